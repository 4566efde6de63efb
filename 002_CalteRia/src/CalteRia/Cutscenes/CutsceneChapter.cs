/*
 * Names an ordered list of cutscene actions. Cutscene walks chapters in list order and plays their
 * actions as one continuous sequence.
 */
using System.Collections.Generic;

namespace CalteRia.Cutscenes
{
    public class CutsceneChapter 
    {

        public string Name
        {
            get;
            set;
        }


        public List<CutsceneAction> Actions
        {
            get { return _actions; }
            set { _actions = value; }
        }
        

        // ACTIONS
        private List<CutsceneAction> _actions = new List<CutsceneAction>();



        public CutsceneChapter()
        {
        }


    } // class CutsceneChapter

} // namespace
