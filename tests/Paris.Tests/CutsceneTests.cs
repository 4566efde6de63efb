using CalteRia.Cutscenes;
using Xunit;

namespace Paris.Tests
{
    public class CutsceneTests
    {
        /// <summary>
        /// After a fast-forward to an action before the end, the next tick starts that action, and
        /// the ones already fast-forwarded are not started again.
        /// </summary>
        [Fact]
        public void TickAfterFastForwardGoesOnFromTheTarget()
        {
            var cutscene = new Cutscene { WaitUntilPlayersReady = false };
            var chapter = new CutsceneChapter();
            for (int i = 0; i < 3; i++)
                chapter.Actions.Add(new WaitCutsceneTimeCutsceneAction { IsBlocking = true });
            cutscene.Chapters.Add(chapter);

            cutscene.Start(null, false);
            cutscene.FastForwardTo(2);
            cutscene.Tick(0.1f);

            Assert.Same(chapter.Actions[2], cutscene.GetCurrentAction());
            Assert.False(chapter.Actions[1].IsStarted);
        }
    }
}
