// Stand-in for the cloud portal: the V2 API routes, over the shared PortalState. Any bearer token
// is accepted (B2C tokens are not checked); it stands for the seed's V2 user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace PortalServer
{
    public static class V2Routes
    {
        public static void Map(WebApplication app, PortalState state)
        {
            var api = app.MapGroup("/api/v2").AddEndpointFilter(async (ctx, next) =>
                ctx.HttpContext.Request.Headers.Authorization.ToString().StartsWith("Bearer ") ? await next(ctx) : Problem(401, "A bearer token is required"));

            api.MapGet("/devices/{serialNumber}", (string serialNumber) =>
            {
                lock (state)
                {
                    var device = state.FindDevice(serialNumber);
                    return device == null ? Problem(404, $"No device {serialNumber}") : Results.Json(Record(state, device));
                }
            });

            api.MapPost("/devices", (AddDeviceRequest dto) =>
            {
                lock (state)
                {
                    if (string.IsNullOrEmpty(dto.SerialNumber))
                    {
                        return Problem(400, "A serial number is required");
                    }
                    if (state.FindDevice(dto.SerialNumber) != null)
                    {
                        return Problem(409, $"Device {dto.SerialNumber} is already on the portal");
                    }
                    if (dto.CustomerId != state.Customer.Id)
                    {
                        return Problem(403, "Unknown customer");
                    }
                    if (state.FindDeviceType(dto.DeviceTypeId) == null)
                    {
                        return Problem(400, "Unknown device type");
                    }
                    if (state.FindBusinessUnit(dto.BusinessUnitId) == null)
                    {
                        return Problem(400, "Unknown business unit");
                    }
                    var device = new Device
                    {
                        Id = Guid.NewGuid(),
                        PrimaryId = state.Devices.Select(d => d.PrimaryId).DefaultIfEmpty(0).Max() + 1,
                        SerialNumber = dto.SerialNumber,
                        DeviceTypeId = dto.DeviceTypeId,
                        CustomerAssetNumber = dto.CustomerAssetNumber,
                        BusinessUnitId = dto.BusinessUnitId,
                        Status = "Active",
                        ServiceDate = dto.ServiceDate == DateTime.MinValue ? null : dto.ServiceDate,
                        LastCalibratedDate = dto.ServiceDate == DateTime.MinValue ? null : dto.ServiceDate,
                        CalibrationDueDate = dto.CalibrationDueDate == DateTime.MinValue ? null : dto.CalibrationDueDate,
                    };
                    state.Devices.Add(device);
                    return Results.Json(Record(state, device), statusCode: 201);
                }
            });

            api.MapPut("/devices/status", (StatusRequest request) =>
            {
                lock (state)
                {
                    if (request.Status != "Active" && request.Status != "InActive")
                    {
                        return Problem(400, $"Unknown status {request.Status}");
                    }
                    var devices = (request.DeviceId ?? new List<Guid>()).Select(state.FindDevice).ToList();
                    if (devices.Count == 0 || devices.Contains(null))
                    {
                        return Problem(404, "Unknown device");
                    }
                    devices.ForEach(d => d.Status = request.Status);
                    return Results.NoContent();
                }
            });

            api.MapPost("/devices/config", (JsonElement body) => Upload(state, body, "config", "deviceChanelConfigDetails"));
            api.MapPost("/devices/eventlogs", (JsonElement body) => Upload(state, body, "eventLog", "eventLogs"));
            api.MapPost("/devices/datalogs", (JsonElement body) => Upload(state, body, "dataLog", "dataLogFiles"));
            api.MapPut("/devices/calibration", (JsonElement body) => Upload(state, body, "calDates", null, device =>
            {
                if (body.TryGetProperty("LastCalibrated", out var last) && last.ValueKind == JsonValueKind.String)
                {
                    device.LastCalibratedDate = last.GetDateTime();
                }
                if (body.TryGetProperty("CalibrationDueDate", out var due) && due.ValueKind == JsonValueKind.String)
                {
                    device.CalibrationDueDate = due.GetDateTime();
                }
            }));

            api.MapGet("/operators", () =>
            {
                lock (state)
                {
                    return Results.Json(state.Operators.Select(o => new { id = o.Id, firstName = o.FirstName, lastName = o.LastName, fullName = o.FullName, uniqueId = o.UniqueId, email = o.Email }).ToList());
                }
            });

            api.MapPost("/devices/{id:guid}/operator", (Guid id, AssignmentRequest request) =>
                Assign(state, id, request.OperatorId, assigned => assigned ? "Device is already assigned; change the assignment instead" : null));
            api.MapPut("/devices/{id:guid}/operator", (Guid id, AssignmentRequest request) =>
                Assign(state, id, request.OperatorId, assigned => assigned ? null : "Device is not assigned"));
            api.MapDelete("/devices/{id:guid}/operator", (Guid id) =>
            {
                lock (state)
                {
                    var device = state.FindDevice(id);
                    if (device == null)
                    {
                        return Problem(404, "Unknown device");
                    }
                    if (device.AssignedOperatorId == null)
                    {
                        return Problem(409, "Device is not assigned");
                    }
                    device.AssignedOperatorId = null;
                    return Results.NoContent();
                }
            });

            api.MapGet("/device-types", () =>
            {
                lock (state)
                {
                    return Results.Json(state.DeviceTypes.Select(t => new { id = t.Id, name = t.Name, description = t.Description }).ToList());
                }
            });

            api.MapGet("/org-structure", () =>
            {
                lock (state)
                {
                    return Results.Json(new { customerId = state.Customer.Id, businessUnits = Node(state.BusinessUnits) });
                }
            });

            api.MapGet("/users/me", () =>
            {
                lock (state)
                {
                    var user = state.FindUser(state.V2UserName);
                    if (user == null)
                    {
                        return Problem(404, "Unknown user");
                    }
                    return Results.Json(new
                    {
                        user = new { id = user.Id, customerId = state.Customer.Id, firstName = user.FirstName, lastName = user.LastName, fullName = user.FullName, emailId = user.Email, status = user.Status, userScope = user.UserScope },
                        authority = user.Authority.Select(a => new { businessUnitId = a.BusinessUnitId, businessUnitName = state.FindBusinessUnit(a.BusinessUnitId)?.Name, roleName = a.RoleName, scope = a.Scope, permissions = a.Permissions }).ToList(),
                    });
                }
            });

            api.MapGet("/app-version", () => { lock (state) { return Results.Json(new { ConnectPCAppVersionInfo = state.AppVersion }); } });
        }

        /// <summary>An error body in the shape the client reads (ProblemDetails).</summary>
        public static IResult Problem(int statusCode, string detail) =>
            Results.Json(new { title = detail, detail, statusCode }, statusCode: statusCode);

        static IResult Upload(PortalState state, JsonElement body, string kind, string listName, Action<Device> apply = null)
        {
            lock (state)
            {
                var device = body.TryGetProperty("deviceId", out var id) && id.TryGetGuid(out var guid) ? state.FindDevice(guid) : null;
                if (device == null)
                {
                    return Problem(404, "Unknown device");
                }
                if (device.Status != "Active")
                {
                    return Problem(409, $"Device {device.SerialNumber} is inactive");
                }
                if (listName != null && (!body.TryGetProperty(listName, out var list) || list.ValueKind != JsonValueKind.Array || list.GetArrayLength() == 0))
                {
                    return Problem(400, "Nothing to store");
                }
                apply?.Invoke(device);
                device.Store(kind, body);
                return Results.NoContent();
            }
        }

        static IResult Assign(PortalState state, Guid deviceId, Guid operatorId, Func<bool, string> refusal)
        {
            lock (state)
            {
                var device = state.FindDevice(deviceId);
                if (device == null)
                {
                    return Problem(404, "Unknown device");
                }
                if (state.FindOperator(operatorId) == null)
                {
                    return Problem(404, "Unknown operator");
                }
                var refused = refusal(device.AssignedOperatorId != null);
                if (refused != null)
                {
                    return Problem(409, refused);
                }
                device.AssignedOperatorId = operatorId;
                device.AssignedOn = DateTime.UtcNow;
                return Results.NoContent();
            }
        }

        static object Record(PortalState state, Device device)
        {
            var op = device.AssignedOperatorId == null ? null : state.FindOperator(device.AssignedOperatorId.Value);
            var channels = device.Uploads.TryGetValue("config", out var configs) && configs.Last().TryGetProperty("deviceChanelConfigDetails", out var list) && list.ValueKind == JsonValueKind.Array
                ? list.EnumerateArray().Select(c => new { channelNumber = c.TryGetProperty("channelNumber", out var n) ? n.GetInt32() : 0, channelName = c.TryGetProperty("sensorDisplayName", out var s) ? s.GetString() : null }).ToList()
                : null;
            return new
            {
                id = device.Id,
                serialNumber = device.SerialNumber,
                deviceType = state.FindDeviceType(device.DeviceTypeId)?.Name,
                customerAssetNumber = device.CustomerAssetNumber,
                lastCalibratedDate = device.LastCalibratedDate,
                calibrationDueDate = device.CalibrationDueDate,
                businessUnit = new { id = device.BusinessUnitId, name = state.FindBusinessUnit(device.BusinessUnitId)?.Name },
                deviceUser = op == null ? null : new { id = op.Id, fullName = op.FullName, uniqueId = op.UniqueId, assignedOn = device.AssignedOn },
                channels = channels ?? new(),
                status = device.Status,
            };
        }

        static object Node(BusinessUnitNode node) =>
            new { id = node.Id, name = node.Name, buLevelName = node.BuLevelName, subBusinessUnits = node.SubBusinessUnits.Select(Node).ToList() };

        public class AddDeviceRequest
        {
            public Guid DeviceTypeId { get; set; }
            public Guid CustomerId { get; set; }
            public Guid BusinessUnitId { get; set; }
            public string SerialNumber { get; set; }
            public string CustomerAssetNumber { get; set; }
            public DateTime ServiceDate { get; set; }
            public DateTime CalibrationDueDate { get; set; }
        }

        public class StatusRequest
        {
            public List<Guid> DeviceId { get; set; }
            public string Status { get; set; }
        }

        public class AssignmentRequest
        {
            public Guid OperatorId { get; set; }
        }
    }
}
