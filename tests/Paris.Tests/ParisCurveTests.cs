using CalteRia.Types;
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
    }
}
