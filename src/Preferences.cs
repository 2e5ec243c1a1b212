using System;

namespace SupervisorDashboards
{
    public static class Preferences
    {
        /// <summary>
        /// The folder the file dialogs open in.
        /// </summary>
        public static string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }
}
