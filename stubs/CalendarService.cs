// Stand-in for the Google.Apis.Calendar.v3 client (not served): its events list on the real Google.Apis classes,
// at SCHOOLAPP_CALENDAR_URL (default Google's).
using System;
using System.Collections.Generic;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3;

public class CalendarService : BaseClientService
{
    public static class Scope
    {
        public const string Calendar = "https://www.googleapis.com/auth/calendar";
    }

    public CalendarService(Initializer initializer) : base(initializer)
    {
        Events = new EventsResource(this);
    }

    public EventsResource Events { get; }
    public override string Name => "calendar";
    public override string BaseUri => Environment.GetEnvironmentVariable("SCHOOLAPP_CALENDAR_URL") ?? "https://www.googleapis.com/calendar/v3/";
    public override string BasePath => "calendar/v3/";
    public override IList<string> Features => new string[0];
}

public class EventsResource
{
    readonly IClientService service;

    public EventsResource(IClientService service)
    {
        this.service = service;
    }

    public ListRequest List(string calendarId) => new ListRequest(service, calendarId);

    public class ListRequest : ClientServiceRequest<Events>
    {
        /// <summary>
        /// Only StartTime in this stub; the real enum also has Updated.
        /// </summary>
        public enum OrderByEnum
        {
            [StringValue("startTime")] StartTime,
        }

        public ListRequest(IClientService service, string calendarId) : base(service)
        {
            CalendarId = calendarId;
            InitParameters();
        }

        [RequestParameter("calendarId", RequestParameterType.Path)] public string CalendarId { get; }
        [RequestParameter("timeMin")] public DateTime? TimeMin { get; set; }
        [RequestParameter("timeMax")] public DateTime? TimeMax { get; set; }
        [RequestParameter("showDeleted")] public bool? ShowDeleted { get; set; }
        [RequestParameter("singleEvents")] public bool? SingleEvents { get; set; }
        [RequestParameter("maxResults")] public int? MaxResults { get; set; }
        [RequestParameter("orderBy")] public OrderByEnum? OrderBy { get; set; }

        public override string MethodName => "list";
        public override string HttpMethod => "GET";
        public override string RestPath => "calendars/{calendarId}/events";

        protected override void InitParameters()
        {
            base.InitParameters();
            RequestParameters.Add("calendarId", new Parameter { Name = "calendarId", IsRequired = true, ParameterType = "path" });
            // Only these six query parameters exist in this stub; the real ListRequest also
            // registers others, such as pageToken, q and timeZone.
            foreach (string name in new[] { "timeMin", "timeMax", "showDeleted", "singleEvents", "maxResults", "orderBy" })
                RequestParameters.Add(name, new Parameter { Name = name, ParameterType = "query" });
        }
    }
}
