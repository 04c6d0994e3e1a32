// Stand-in for the cloud portal: the V1.5 API routes, over the shared PortalState.
// Sign-in checks user name and password against the seed and issues a session; every other route
// takes that session as a bearer token and answers 401 without it.
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PortalServer
{
    public static class V15Routes
    {
        public static void Map(WebApplication app, PortalState state)
        {
            app.MapPost("/api/v15/account/login", (JsonElement body) =>
            {
                string userName = Text(body, "UserName"), password = Text(body, "Password");
                lock (state)
                {
                    User user = state.FindUser(userName);
                    if (user == null || user.Password == null || user.Password != password)
                    {
                        return Results.Json(new { Message = "Invalid user name or password." }, statusCode: 401);
                    }
                    string token = Guid.NewGuid().ToString("N");
                    state.Sessions[token] = user.UserName;
                    return Results.Json(new { SessionToken = token, user.FullName });
                }
            });

            app.MapPost("/api/v15/account/logout", (HttpRequest request) =>
            {
                lock (state)
                {
                    string token = Session(request, state);
                    if (token == null)
                    {
                        return NotSignedIn();
                    }
                    state.Sessions.Remove(token);
                    return Results.Ok();
                }
            });

            app.MapGet("/api/v15/devices/{serial}", (string serial, HttpRequest request) =>
            {
                lock (state)
                {
                    if (Session(request, state) == null)
                    {
                        return NotSignedIn();
                    }
                    Device device = state.FindDevice(serial);
                    if (device == null)
                    {
                        return Results.Json(new { Message = "Device not found." }, statusCode: 404);
                    }
                    BusinessUnitNode division = state.FindBusinessUnit(device.BusinessUnitId);
                    Operator op = device.AssignedOperatorId == null ? null : state.FindOperator(device.AssignedOperatorId.Value);
                    return Results.Json(new
                    {
                        DeviceDetails = new
                        {
                            DeviceId = device.PrimaryId,
                            device.SerialNumber,
                            AssetNumber = device.CustomerAssetNumber,
                            DivisionId = division?.PrimaryId ?? 0,
                            DivisionName = division?.Name,
                            LastUploadDate = device.LastUploadDate?.ToString("o"),
                            LastCalibrated = device.LastCalibratedDate?.ToString("o"),
                            CalibrationDue = device.CalibrationDueDate?.ToString("o"),
                            AssignedOperator = op == null ? new object() : OperatorRecord(state, op),
                            MigrationStatus = 0,
                        }
                    });
                }
            });

            // Uploads: each body names its device by SerialNumber and is kept on it as sent.
            foreach (var (path, kind) in new[] { ("deviceconfig", "config"), ("eventlogs", "eventLog"), ("caldue", "calDue"), ("lastcal", "lastCal"), ("datalogs", "dataLog") })
            {
                app.MapPost("/api/v15/" + path, (JsonElement body, HttpRequest request) =>
                {
                    lock (state)
                    {
                        if (Session(request, state) == null)
                        {
                            return NotSignedIn();
                        }
                        Device device = state.FindDevice(Text(body, "SerialNumber"));
                        if (device == null)
                        {
                            return Results.Json(new { Message = "Device not found." }, statusCode: 404);
                        }
                        device.Store(kind, body);
                        return Results.Ok();
                    }
                });
            }

            app.MapGet("/api/v15/operators", (HttpRequest request) =>
            {
                lock (state)
                {
                    if (Session(request, state) == null)
                    {
                        return NotSignedIn();
                    }
                    return Results.Json(new { AvailableOperators = state.Operators.Select(o => OperatorRecord(state, o)).ToList() });
                }
            });

            // Assign and change give the device to the operator; unassign frees it.
            foreach (string action in new[] { "assign", "change", "unassign" })
            {
                app.MapPost("/api/v15/assignments/" + action, (JsonElement body, HttpRequest request) =>
                {
                    lock (state)
                    {
                        if (Session(request, state) == null)
                        {
                            return NotSignedIn();
                        }
                        Device device = state.FindDevice(Text(body, "SerialNumber"));
                        if (device == null)
                        {
                            return Results.Json(new { Message = "Device not found." }, statusCode: 404);
                        }
                        if (action == "unassign")
                        {
                            device.AssignedOperatorId = null;
                            return Results.Ok();
                        }
                        Operator op = body.TryGetProperty("OperatorPrimaryID", out JsonElement id) && id.ValueKind == JsonValueKind.Number
                            ? state.FindOperator(id.GetInt32()) : null;
                        if (op == null)
                        {
                            return Results.Json(new { Message = "Operator not found." }, statusCode: 404);
                        }
                        device.AssignedOperatorId = op.Id;
                        device.AssignedOn = DateTime.UtcNow;
                        return Results.Ok();
                    }
                });
            }

            app.MapGet("/api/v15/appversion", (HttpRequest request) =>
            {
                lock (state)
                {
                    return Results.Json(new { ConnectPCAppVersionInfo = state.AppVersion });
                }
            });
        }

        private static object OperatorRecord(PortalState state, Operator op) => new
        {
            OperatorPrimaryId = op.PrimaryId,
            OperatorName = op.FullName,
            op.Email,
            Area = state.FindBusinessUnit(op.BusinessUnitId)?.Name,
            OperatorId = op.UniqueId,
            AssignedDevices = state.Devices.Where(d => d.AssignedOperatorId == op.Id).Select(d => d.SerialNumber).ToList(),
        };

        /// <summary>The request's session token when sign-in issued it, else null.</summary>
        private static string Session(HttpRequest request, PortalState state)
        {
            string header = request.Headers.Authorization.ToString();
            string token = header.StartsWith("Bearer ") ? header.Substring(7) : null;
            return token != null && state.Sessions.ContainsKey(token) ? token : null;
        }

        private static IResult NotSignedIn() => Results.Json(new { Message = "Not signed in." }, statusCode: 401);

        private static string Text(JsonElement body, string name) =>
            body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }
}
