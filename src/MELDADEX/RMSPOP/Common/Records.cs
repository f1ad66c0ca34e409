using System;

namespace MELDADEX.RMSPOP.Common {
    /// <summary>Base of the records: the row ID.</summary>
    public class recBase {
        public int ID { get; set; }
    }

    public interface ILookupable {
        int ID { get; }
        string Code { get; }
        string Name { get; }
    }

    /// <summary>ID, code and name of a looked-up row (ID 0 when not found).</summary>
    public class recLookup : recBase, ILookupable {
        public recLookup(int id, string code, string name) {
            ID = id;
            Code = code;
            Name = name;
        }

        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Licence request and answer between the module and the host.</summary>
    public class LicenceParam {
        public int AppID { get; set; }
        public string AppName { get; set; }
        public Version AppVersion { get; set; }
        public int SoftwareID { get; set; }
        public string SoftwareKey { get; set; }
        public bool DatabaseHQ { get; set; }
        public LicenceStatus Status { get; set; }
    }

    /// <summary>Access manager of the host (type name only).</summary>
    public class ContextAccessManagerRms {
    }
}
