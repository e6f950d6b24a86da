/*
 * Provides the database schema versions by order number, from 1 up to CurrentOrder, creating each
 * one through reflection.
 */
using System.Reflection;

using VelraDor.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(VelraDor.Droid.Services.DBVersions_Android))]
namespace VelraDor.Droid.Services {
    public class DBVersions_Android : IDBVersions {
        public int CurrentOrder { get { return 6; } }
        public IDBVersion Current { get { return GetVersion(CurrentOrder); } }

        public IDBVersion GetVersion(int order) {
            if ((order >= 1) && (order <= CurrentOrder)) {
                // The class is found by name, so order 3 creates "VelraDor.Droid.Data.DBVersion3";
                // when no type has that name, CreateInstance returns null.
                return (IDBVersion)Assembly.GetExecutingAssembly().CreateInstance("VelraDor.Droid.Data.DBVersion" + order.ToString());
            } else {
                return null;
            }
        }
    }
}
