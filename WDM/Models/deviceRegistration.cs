/*
 * One SQLite row holding the device's GUID under an auto-incremented key.
 */
using SQLite;

namespace WDM.Models
{
    public class deviceRegistration
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string guid { get; set; }
    }
}
