using CalteRia.Types;
using Microsoft.Xna.Framework;
using Xunit;

namespace Paris.Tests
{
    public class ParisCurveTests
    {
        /// <summary>
        /// A key whose Position was set before it had a curve (ParisCurveKey keeps it until
        /// SetParentCurve) goes into the curve once, so removing it leaves the curve without it.
        /// </summary>
        [Fact]
        public void KeyPositionedBeforeItsCurveIsAddedOnce()
        {
            var curve = new ParisCurve();
            var key = new ParisCurveKey { Value = 1 };
            key.Position = 2;
            curve.KeyCollection.Add(key);
            Assert.Equal(1f, curve.Evaluate(2));

            curve.KeyCollection.Remove(key);
            Assert.Equal(0f, curve.Evaluate(2));
        }

        /// <summary>
        /// A key moved past its neighbour takes its new place in the key list as in the curve, so
        /// removing by index takes the same key out of both.
        /// </summary>
        [Fact]
        public void KeyMovedPastItsNeighbourIsRemovedByItsNewIndex()
        {
            var curve = new ParisCurve();
            var first = new ParisCurveKey(0, 1, 0, 0, CurveContinuity.Smooth);
            curve.KeyCollection.Add(first);
            curve.KeyCollection.Add(new ParisCurveKey(1, 2, 0, 0, CurveContinuity.Smooth));

            first.Position = 2;
            curve.KeyCollection.RemoveAt(1);
            Assert.Equal(2f, curve.KeyCollection[0].Value);
            Assert.Equal(2f, curve.Evaluate(2));
        }
    }
}
