using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    /// <summary>A device offering a list of buttons.</summary>
    public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
    {
        public List<string> buttons { get; } = new List<string>();
        public string coverType { get; set; } = string.Empty;
    }
}
