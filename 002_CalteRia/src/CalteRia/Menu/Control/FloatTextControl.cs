/*
 * Displays a floating-point value as text, formatted through a FloatString. The format comes from
 * FormatLocID when that ID is not empty, otherwise from FormatString, and falls back to "{0}" when
 * both are empty. Assigning either format property, or calling Reset, rebuilds the format. Render
 * applies the text case, draws an optional drop shadow, then draws the main text. GetSelectionZone
 * measures the same cased string to build a rectangle whose bottom edge sits on Position.Y.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using System.ComponentModel;
using CalteRia.System.Localisation;
using CalteRia.Types;

namespace CalteRia.Menu.Control
{
    public class FloatTextControl : MenuObject
    {
        /// <summary>
        /// Localised format source. When it is not empty it overrides _format; UpdateFormat
        /// enforces that precedence.
        /// </summary>
        private LocID _formatLocID = new();
        private string _format = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Draw text with this font.")]
        public FontID TextFont { get; set; } = new();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Affects rendering of text")]
        public TextCase Case { get; set; } = TextCase.Normal;


        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Text color.")]
        public Color TextColor { get; set; } = Color.White;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Alignement of text.")]
        public Renderer.Alignment TextAlignement { get; set; } = Renderer.Alignment.Left;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Outline color.")]
        public Color OutlineColor { get; set; } = Color.Transparent;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Drop shadow color.")]
        public Color DropShadowColor { get; set; } = Color.Black;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Scale of text. 1 = normal scale, 2 = double size, 0.5 = half, etc")]
        public float Scale { get; set; } = 1;

        /// <summary>
        /// The single holder of the number and its format. Value, StringValue and UpdateFormat all
        /// work on this instance, and both Render and GetSelectionZone read the text from its
        /// StringValue.
        /// </summary>
        private readonly FloatString _floatString = new();

        public FloatTextControl()
        {
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Formating text.")]
        public LocID FormatLocID
        {
            get => _formatLocID;
            set
            {
                _formatLocID = value;
                UpdateFormat();
            }
        }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Formating text.")]
        public string FormatString
        {
            get => _format;
            set
            {
                _format = value;
                UpdateFormat();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Offset of drop shadow. (0,0 to have none)")]
        public Vector2 DropShadowOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Offset of text. (0,0 to have none)")]
        public Vector2 TextOffset { get; set; }

        /// <summary>
        /// Value and StringValue pass straight through to the shared FloatString, so any formatting
        /// or parsing is done there and not in this control.
        /// </summary>
        public float Value
        {
            get => _floatString.Value;
            set => _floatString.Value = value;
        }

        public string StringValue
        {
            get => _floatString.StringValue;
            set => _floatString.StringValue = value;
        }

        public override void Reset()
        {
            // Running UpdateFormat after the base reset reapplies whichever format the properties
            // currently select to the shared FloatString.
            base.Reset();//very important!
            UpdateFormat();
        }

        private void UpdateFormat()
        {
            // For example, an empty LocID with FormatString "" gives "{0}". An empty LocID with
            // FormatString "{0}%" uses that string as it is. A non-empty LocID ignores
            // FormatString entirely and uses the localised text.
            if (_formatLocID.IsEmpty)
            {
                if (_format.Length > 0) _floatString.Format = _format;
                else _floatString.Format = "{0}";
            }
            else _floatString.Format = FormatLocID.GetString();
        }
        public override Rectangle GetSelectionZone()
        {
            string str = _floatString.StringValue;
            var renderer = Renderer.Singleton;
            // The case change is applied before measuring so that the zone's width matches the
            // uppercased or lowercased text that Render draws.
            switch (Case)
            {
                case TextCase.Lowercase: str = str.ToLower(); break;
                case TextCase.Uppercase: str = str.ToUpper(); break;
            }
            var stringSize = renderer.MeasureString(TextFont.GetFontIndex(), str);
            var fontInfo = renderer.FontManager.GetFontInfo(TextFont.GetFontIndex());

            // The rectangle spans upward from Position.Y, so Position marks the bottom-left. For a
            // 40x10 string at (100,50) it is (100,40,40,10). Centered alignment shifts X to 80,
            // and Right alignment shifts it to 60.
            Rectangle rectangle = new((int)Position.X, (int)(Position.Y - stringSize.Y), (int)stringSize.X, (int)stringSize.Y);
            if (TextAlignement == Renderer.Alignment.Centered)
                rectangle.X -= (int)(stringSize.X / 2);
            else if (TextAlignement == Renderer.Alignment.Right)
                rectangle.X -= (int)(stringSize.X);
            return rectangle;
        }
        public override void Render()
        {
            base.Render();

            var renderer = Renderer.Singleton;
            var str = _floatString.StringValue;
            switch (Case)
            {
                case TextCase.Lowercase:
                    // The case conversion runs over the whole string, including any special code
                    // sequences, so strings that contain them are rejected by the assert before
                    // conversion.
                    Paris.System.Utilities.Assert.Throw(!GameFont.ContainsSpecialCodePath(str), "String with special code + TextCase.Lowercase not supported.");
                    str = str.ToLower(); break;
                case TextCase.Uppercase:
                    Paris.System.Utilities.Assert.Throw(!GameFont.ContainsSpecialCodePath(str), "String with special code + TextCase.Uppercase not supported.");
                    str = str.ToUpper(); break;
            }

            // The shadow copy is issued first, at the same priority, in DropShadowColor and with
            // no outline. A zero offset skips it completely.
            if (DropShadowOffset != Vector2.Zero)
            {
                renderer.DrawTextAligned(TextFont.GetFontIndex(), Position2D + TextOffset + DropShadowOffset, str, DropShadowColor, Color.Transparent, TextAlignement, Scale, GetRenderPriority());
            }
            renderer.DrawTextAligned(TextFont.GetFontIndex(), Position2D + TextOffset, str, TextColor, OutlineColor, TextAlignement, Scale, GetRenderPriority());
        }
    }
}
