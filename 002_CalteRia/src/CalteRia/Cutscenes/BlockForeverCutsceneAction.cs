using System.ComponentModel;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Never finishes: a blocking one holds the cutscene at this point until something else
    /// ends or skips it.
    /// </summary>
    [DisplayName("Block Forever")]
    public class BlockForeverCutsceneAction : CutsceneAction
    {
        public BlockForeverCutsceneAction()
        {
            IsBlocking = true;
        }

        public override string UIDisplay => "Block forever";

        public override bool IsDone => false;
    }
}
