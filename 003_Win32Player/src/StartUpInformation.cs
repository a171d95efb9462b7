/*
 * Holds which startup the engine uses: either a command-line width and height, or an
 * EngineStartUpItem. The item overload also records the item as LastItem and saves its name to the
 * ini under LastStartUpItemName.
 */
namespace Win32Player
{
    public class StartUpInformation
    {
        public EngineStartUpItem CurrentItem { get; private set; }

        public EngineStartUpItem LastItem { get; private set; }

        public bool IsCommandLine { get; private set; }

        public int CommandLineWidth { get; private set; }

        public int CommandLineHeight { get; private set; }

        /// <summary>
        /// Only the mode flag and the size change; CurrentItem and LastItem stay as they were.
        /// </summary>
        public void SetStartUp(int width, int height)
        {
            IsCommandLine = true;
            CommandLineWidth = width;
            CommandLineHeight = height;
        }

        public void SetStartUp(EngineStartUpItem item)
        {
            // item must not be null, because its IsSelected is set below. Choosing the same item
            // again keeps it selected.
            if (CurrentItem != null && CurrentItem != item)
            {
                CurrentItem.IsSelected = false;
            }
            LastItem = item;
            CurrentItem = item;
            IsCommandLine = false;
            CurrentItem.IsSelected = true;

            INIClass.IniWriteValue("Win32Player", "LastStartUpItemName", CurrentItem.Name, INIClass.GetConfigIniPath());
        }

        public void StopStartUp()
        {
            // The stopped item is deselected, so a later SetStartUp leaves one item selected.
            if (CurrentItem != null)
            {
                CurrentItem.IsSelected = false;
            }
            // LastItem is kept, so the Start command can reuse it.
            CurrentItem = null;
        }
    }
}
