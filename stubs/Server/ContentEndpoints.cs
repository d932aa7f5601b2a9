// Stand-in for the content service (CMS entries) and the service-status API.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace TalveTro.StandIn.Server
{
    public static class ContentEndpoints
    {
        public static void Map(WebApplication app, ServerState state)
        {
            // Entries are answered as stored: the file holds them in the wire shape.
            app.MapGet("/content/{**path}", (string path, HttpRequest request) =>
            {
                if (!state.Data.ContentVersions.Contains(request.Headers["Api-Version"].ToString()))
                    return Results.BadRequest("unsupported version");
                return state.Data.Content.TryGetValue(path, out var entry)
                    ? Results.Text(entry.ToString(Formatting.None), "application/json")
                    : Results.NotFound();
            });

            // An alert that has not ended yet is answered; otherwise there is no content.
            app.MapGet("/servicestatus/alerts/{name}", (string name) =>
            {
                var now = DateTimeOffset.UtcNow;
                var alert = state.Data.ServiceStatus
                    .Where(s => s.ServiceName == name && (s.AlertEndDate == null || s.AlertEndDate > now))
                    .OrderBy(s => s.AlertStartDate)
                    .FirstOrDefault();
                if (alert == null) return Results.NoContent();
                return Results.Text(JsonConvert.SerializeObject(new
                {
                    alertType = alert.AlertType,
                    alertStartDate = alert.AlertStartDate?.UtcDateTime,
                    alertEndDate = alert.AlertEndDate?.UtcDateTime
                }), "application/json");
            });
        }
    }
}
