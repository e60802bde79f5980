// Stand-in for the phone's part of the app's local database: the file in the phone's data folder.
using System.IO;
using ZenroTix.Services;

namespace DeviceHost
{
    public class LocalDatabase : ISQLite
    {
        public string ConnectionAsync()
        {
            return Path.Combine(Phone.DataFolder, "ZenroTix.db3");
        }
    }
}
