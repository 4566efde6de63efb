/*
 * Describes the JSON index of action set files: a list of paths that InputActionManager.Load reads
 * to find each set and that Save rebuilds from the set names.
 */
using CalteRia;
using System.Collections.Generic;
using Paris.System.Helper;

namespace Paris.System.Input
{
    [ParisSerializable]
    public class InputActionSetList
    {
        public List<InputActionSetListItem> Items { get; set; } = new List<InputActionSetListItem>();
    }

    [ParisSerializable]
    public class InputActionSetListItem
    {
        public string Path { get; set; }

        public InputActionSetListItem()
        {
        }
        public InputActionSetListItem(string path)
        {
            Path = path;
        }
    }
}
