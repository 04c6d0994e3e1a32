// Stand-in for the cloud portal's data store (V2 and V1.5 APIs share it): held in memory,
// seeded from seed.json. Route files lock on the state (lock (state)) while they read or change it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace PortalServer
{
    public class PortalState
    {
        public Customer Customer { get; set; } = new Customer();
        /// <summary>Root of the business-unit tree.</summary>
        public BusinessUnitNode BusinessUnits { get; set; } = new BusinessUnitNode();
        public List<DeviceType> DeviceTypes { get; set; } = new List<DeviceType>();
        public List<Operator> Operators { get; set; } = new List<Operator>();
        public List<User> Users { get; set; } = new List<User>();
        public List<Device> Devices { get; set; } = new List<Device>();
        /// <summary>Latest desktop application version the portal offers.</summary>
        public AppVersion AppVersion { get; set; } = new AppVersion();
        /// <summary>The user every V2 bearer token stands for: B2C tokens are not checked here.</summary>
        public string V2UserName { get; set; }
        /// <summary>V1.5 sessions: token issued at sign-in to the user name.</summary>
        public Dictionary<string, string> Sessions { get; set; } = new Dictionary<string, string>();

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public static PortalState Load(string seedPath = null)
        {
            seedPath ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
            return JsonSerializer.Deserialize<PortalState>(File.ReadAllText(seedPath), Json);
        }

        public Device FindDevice(string serial) =>
            Devices.FirstOrDefault(d => string.Equals(d.SerialNumber, serial, StringComparison.OrdinalIgnoreCase));
        public Device FindDevice(Guid id) => Devices.FirstOrDefault(d => d.Id == id);
        public Operator FindOperator(Guid id) => Operators.FirstOrDefault(o => o.Id == id);
        public Operator FindOperator(int primaryId) => Operators.FirstOrDefault(o => o.PrimaryId == primaryId);
        public User FindUser(string userName) =>
            Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
        public DeviceType FindDeviceType(Guid id) => DeviceTypes.FirstOrDefault(t => t.Id == id);

        public IEnumerable<BusinessUnitNode> AllBusinessUnits() => BusinessUnits.Flatten();
        public BusinessUnitNode FindBusinessUnit(Guid id) => AllBusinessUnits().FirstOrDefault(b => b.Id == id);
    }

    public class Customer
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class BusinessUnitNode
    {
        public Guid Id { get; set; }
        /// <summary>Integer key, the V1.5 division id.</summary>
        public int PrimaryId { get; set; }
        public string Name { get; set; }
        public string BuLevelName { get; set; }
        public List<BusinessUnitNode> SubBusinessUnits { get; set; } = new List<BusinessUnitNode>();

        public IEnumerable<BusinessUnitNode> Flatten() =>
            new[] { this }.Concat(SubBusinessUnits.SelectMany(s => s.Flatten()));
    }

    public class DeviceType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Operator
    {
        /// <summary>V2 key.</summary>
        public Guid Id { get; set; }
        /// <summary>V1.5 key.</summary>
        public int PrimaryId { get; set; }
        /// <summary>The id on the operator's badge.</summary>
        public string UniqueId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public Guid BusinessUnitId { get; set; }
        public string FullName => FirstName + " " + LastName;
    }

    public class User
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        /// <summary>V1.5 sign-in password; V2 users sign in through B2C and have none.</summary>
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Status { get; set; }
        public string UserScope { get; set; }
        public List<Authority> Authority { get; set; } = new List<Authority>();
        public string FullName => FirstName + " " + LastName;
    }

    public class Authority
    {
        public Guid BusinessUnitId { get; set; }
        public string RoleName { get; set; }
        public string Scope { get; set; }
        public List<string> Permissions { get; set; } = new List<string>();
    }

    public class Device
    {
        /// <summary>V2 key.</summary>
        public Guid Id { get; set; }
        /// <summary>V1.5 key.</summary>
        public int PrimaryId { get; set; }
        public string SerialNumber { get; set; }
        public Guid DeviceTypeId { get; set; }
        public string CustomerAssetNumber { get; set; }
        public Guid BusinessUnitId { get; set; }
        /// <summary>"Active" or "InActive".</summary>
        public string Status { get; set; }
        /// <summary>Guid of the assigned operator; null when unassigned.</summary>
        public Guid? AssignedOperatorId { get; set; }
        public DateTime AssignedOn { get; set; }
        public DateTime? LastCalibratedDate { get; set; }
        public DateTime? CalibrationDueDate { get; set; }
        public DateTime? ServiceDate { get; set; }
        public DateTime? LastUploadDate { get; set; }
        /// <summary>What was uploaded, per kind ("config", "eventLog", "calDates", "dataLog", ...), each body as sent.</summary>
        public Dictionary<string, List<JsonElement>> Uploads { get; set; } = new Dictionary<string, List<JsonElement>>();

        public void Store(string kind, JsonElement body)
        {
            if (!Uploads.TryGetValue(kind, out var list))
            {
                Uploads[kind] = list = new List<JsonElement>();
            }
            list.Add(body.Clone());
            LastUploadDate = DateTime.UtcNow;
        }
    }

    public class AppVersion
    {
        public int Id { get; set; }
        public string Version { get; set; }
        public string Checksum { get; set; }
        public string Description { get; set; }
        public string CreatedDate { get; set; }
    }
}
