using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>A list of buttons shown for an item, at most number of them.</summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string item, int number)
        {
            Number = number;
        }

        public int Number { get; }
        public List<string> Buttons { get; } = new List<string>();

        public void AddButtons(IEnumerable<string> names)
        {
            foreach (string name in names)
                if (Buttons.Count < Number)
                    Buttons.Add(name);
        }
    }

    /// <summary>A button list of which one button at a time is current.</summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int group, string item, int number)
            : base(owner, item, number)
        {
        }

        public string Current { get; private set; } = string.Empty;

        /// <summary>Makes the button current; a name not in the list leaves the current one.</summary>
        public void setMode(string mode)
        {
            if (Buttons.Contains(mode))
                Current = mode;
        }
    }
}
