/*
 * Holds an X and Y float pair that property grids show as expandable sub-fields, hands it to XNA
 * code as a Vector2, and prints it as "X,Y".
 */
using Microsoft.Xna.Framework;
using System;
using System.ComponentModel;

namespace CalteRia.Types
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PropertyVector2
    {
        private float x = 0;
        private float y = 0;

        public float X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }

        public float Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }

        /// <summary>
        /// Not Browsable in GUI since that has no use and throws an exception in color conversion
        /// </summary>
        [Browsable(false)]
        public Vector2 Vector
        {
            get
            {
                // Builds a fresh Vector2 on each read, so changing the returned copy leaves X and
                // Y unchanged.
                return new Vector2(X, Y);
            }
        }

        public override string ToString()
        {
            // For example, X = 3 and Y = 4 give "3,4".
            return X.ToString() + "," + Y.ToString();
        }
    }
}
