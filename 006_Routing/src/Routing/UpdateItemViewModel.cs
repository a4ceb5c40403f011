/*
 * Supplies constant values for an update item that stands for no real update, so every property
 * reads the same each time and nothing here holds state.
 */
namespace Routing
{
    using System;
    using OBBEBEX.Enums;

    partial class UpdateItemViewModel : IUpdateItem
    {
        public UpdateItemViewModel() { }

        /// <summary>
        /// This item stands for no real update, so there is nothing to apply.
        /// </summary>
        public void Apply() { }
        public Boolean Busy
        {
            get { return true; }
        }

        public string DownloadSize
        {
            // A fixed display string, not a computed size.
            get { return "0.005 MB"; }
        }

        public Boolean IsEnabled
        {
            get { return true; }
        }

        public Boolean ShowTick
        {
            get { return false; }
        }

        public string SmallText
        {
            get { return "Do you want to run this update?"; }
        }

        public string ToolTip
        {
            // Empty, so there is no tool tip text.
            get { return ""; }
        }

        public UpdateConfidence UpdateConfidence
        {
            get { return UpdateConfidence.Warning; }
        }
    }
}
