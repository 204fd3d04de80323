// Stand-in for the Google.Apis.Calendar.v3 client's data classes: the fields that src/ reads.
using System;
using System.Collections.Generic;

namespace Google.Apis.Calendar.v3.Data;

public class Events
{
    public IList<Event> Items { get; set; }
}

public class Event
{
    public string Summary { get; set; }
    public string Description { get; set; }
    public string ColorId { get; set; }
    public EventDateTime Start { get; set; }
    public EventDateTime End { get; set; }
}

public class EventDateTime
{
    public string Date { get; set; }
    public DateTime? DateTime { get; set; }
}
