/*
 * Loads upcoming events from one Google Calendar and shows them as a scrollable list of buttons,
 * with a header for each day. Start authorizes once through the static credential, whose tokens
 * are cached on disk. LoadCalendar is the main path: it checks the network and the cached tokens,
 * fetches events through GetEvents, then instantiates headers, rows and buttons from prefabs.
 * Dates in yyyy-MM-dd form are the shared key that puts all-day and timed events under the same
 * header. Reloads are throttled to one per refreshTimeSpan unless forced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.UI;
using static AccountManager;
using System.Net.NetworkInformation;

public class CalendarManager : MonoBehaviour
{

    private static string[] Scopes = { CalendarService.Scope.Calendar };
    private static string ApplicationName = "Google Calendar API .NET Quickstart";
    /// <summary>
    /// Time of the last completed load. It starts at DateTime.MinValue, so the first load is never
    /// throttled, and it is not updated when a load ends early.
    /// </summary>
    private DateTime lastRefresh;
    /// <summary>
    /// Five minutes; LoadCalendar skips an unforced reload that comes sooner than this after
    /// lastRefresh.
    /// </summary>
    private TimeSpan refreshTimeSpan = new TimeSpan(0,5,0);

    public static string credentialsFPath()
    {
        return Application.dataPath + "/credentials.json";
    }
    /// <summary>
    /// Static, so all instances share it; only ConnectToCalendar sets it, and GetEvents uses it for
    /// every request.
    /// </summary>
    static UserCredential credential;

    public VerticalLayoutGroup verticalLayoutGroup;
    public HorizontalLayoutGroup horizontalLayout;
    public Button eventElement;
    public TextMeshProUGUI txt_Date;
    public ScrollRect scrollRect;

    public Color colorHausaufgabe;
    public Color colorTest;
    public Color colorErinnerung;
    public Color colorInformation;
    public Color colorVideokonferenz;
    public Color colorSpecific;

    /// <summary>
    /// The yyyy-MM-dd date of the last event placed, compared with each following event to decide
    /// whether a new day header is needed.
    /// </summary>
    private String latestDate;

    /// <summary>
    /// Counts events placed in the current load; only its zero value is read, to mark the first
    /// event.
    /// </summary>
    private int counter;

    public GameObject image_Loading;

    public GameObject ConnectionErrorScreen;

    // Start is called before the first frame update
    private void Start()
    {
        ConnectToCalendar();
    }



    /// <summary>
    /// Reads the OAuth client secrets from credentials.json and blocks on .Result until
    /// authorization finishes, which can mean waiting for the user in a browser when no token is
    /// cached. With fullPath true, FileDataStore uses "token.json" as a folder path as given, so it
    /// resolves against the process working directory and later runs reuse the stored token. A
    /// missing credentials.json throws.
    /// </summary>
    public static void ConnectToCalendar()
    {
        using (var stream = new FileStream(credentialsFPath(), FileMode.Open, FileAccess.Read))
        {
            string credPath = "token.json";
            credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                GoogleClientSecrets.Load(stream).Secrets, Scopes, "user",
                CancellationToken.None, new FileDataStore(credPath, true), null).Result;
        }
    }

    public void DeleteCalendarData()
    {
        // Deletes the whole token folder, so the next LoadCalendar finds no cached data and starts
        // authorization again; credentials.json must exist because it is opened first.
        using (var stream = new FileStream(credentialsFPath(), FileMode.Open, FileAccess.ReadWrite))
        {
            Directory.Delete("token.json", true);
        }
    }
    private bool CalendarDataExist()
    {
        using (var stream = new FileStream(credentialsFPath(), FileMode.Open, FileAccess.ReadWrite))
        {
            // Checks for the FileDataStore token folder, not a file; credentials.json is held open
            // during the check and must exist.
            return Directory.Exists("token.json");
        }
    }

    // Create Google Calendar API service.
    public Events GetEvents()
    {
        try
        {
            // A new service is built on each call from the static credential, so ConnectToCalendar
            // must have run first.
            var service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = ApplicationName,
            });
            // Define parameters of request.
            EventsResource.ListRequest request = service.Events.List("YOUR_CALENDAR_ID@group.calendar.google.com");
            request.TimeMin = DateTime.Now;
            // The window runs from now to midnight at the start of the 30th day ahead.
            // SingleEvents expands recurring events into single instances, which the Calendar API
            // requires for ordering by start time.
            request.TimeMax = DateTime.Today.AddDays(30);
            request.ShowDeleted = false;
            request.SingleEvents = true;
            request.MaxResults = 100;
            request.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;

            // List events.
            return request.Execute();
        }
        catch
        {
            // Any failure, network or authorization, shows the error screen and returns null,
            // which LoadCalendar treats as the end of the load.
            ConnectionErrorScreen.SetActive(true);
            image_Loading.SetActive(false);
            return null;
        }
    }

    public void OpenInWeb()
    {
        System.Diagnostics.Process.Start("https://calendar.google.com/calendar/u/0/r");
    }

    public void OpenCalendar(bool refresh)
    {
        // Not awaited: this returns when LoadCalendar first yields, and the rest of the load runs
        // as a continuation.
        LoadCalendar(refresh);
    }

    public async Task LoadCalendar(bool refresh)
    {

        // Example: with lastRefresh at 10:00, a call at 10:03 without refresh returns at once,
        // while a call at 10:06 reloads.
        if (DateTime.Now < lastRefresh.Add(refreshTimeSpan) && !refresh)
            return;
        image_Loading.SetActive(true);
        ConnectionErrorScreen.SetActive(false);
        await Task.Delay(1);
        // Removes the list built by the previous load before any check, so a reload that fails
        // leaves an empty view.
        Destroy(scrollRect.GetComponentInChildren<VerticalLayoutGroup>()?.gameObject);
        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            ConnectionErrorScreen.SetActive(true);
            image_Loading.SetActive(false);
            return;
        }
        // Without cached tokens it only authorizes and stops. lastRefresh stays unchanged, so the
        // next call loads without throttling.
        if (!CalendarDataExist())
        {
            ConnectToCalendar();
            image_Loading.SetActive(false);
            return;
        }
        VerticalLayoutGroup verticalLayout = Instantiate(verticalLayoutGroup, scrollRect.transform);
        scrollRect.content = verticalLayout.GetComponent<RectTransform>();
        HorizontalLayoutGroup horLay = Instantiate(horizontalLayout, verticalLayout.transform);
        counter = 0;
        Events events = GetEvents();
        if (events == null)
            return;

        // Events arrive ordered by start time, so events on the same date are adjacent and one
        // header per run of them is enough.
        foreach (var ev in events.Items)
        {
            //Datum
            if (counter == 0)
            {
                // The first event always gets a header. latestDate then holds its all-day Date,
                // which is null for a timed event, so the check below compares null with null or
                // equal strings and adds no second header.
                TextMeshProUGUI txtDate = Instantiate(txt_Date, verticalLayout.transform);
                txtDate.text = SetDate(ev.Start.Date, ev.Start.DateTime);
                horLay = Instantiate(horizontalLayout, verticalLayout.transform);
                latestDate = ev.Start.Date;
            }


            // A timed event has a null Date, so its start DateTime is also formatted to yyyy-MM-dd
            // and compared. A new header and row are made only when neither form matches the
            // previous event's date.
            if (ev.Start.Date != latestDate && ConvertFromDatetime(ev.Start.DateTime) != latestDate)
            {
                TextMeshProUGUI txtDate = Instantiate(txt_Date, verticalLayout.transform);
                txtDate.text = SetDate(ev.Start.Date, ev.Start.DateTime);
                horLay = Instantiate(horizontalLayout, verticalLayout.transform);
            }

            // Stores the date in yyyy-MM-dd form for either kind of event.
            if (ev.Start.Date == null)
                latestDate = ConvertFromDatetime(ev.Start.DateTime);
            else
                latestDate = ev.Start.Date;

            Button evElement = Instantiate(eventElement, horLay.transform);
            // ColorId values 10, 11, 7, 5 and 3 map to the five named colours; any other id,
            // including null, gets colorSpecific.
            if (ev.ColorId == "10")
                evElement.image.color = colorHausaufgabe;
            else if (ev.ColorId == "11")
                evElement.image.color = colorTest;
            else if (ev.ColorId == "7")
                evElement.image.color = colorErinnerung;
            else if (ev.ColorId == "5")
                evElement.image.color = colorInformation;
            else if (ev.ColorId == "3")
                evElement.image.color = colorVideokonferenz;
            else
                evElement.image.color = colorSpecific;

            

            // Children are matched by GameObject name, so the prefab's text objects must have
            // "Summary" or "Description" in their names.
            TextMeshProUGUI[] texts = evElement.GetComponentsInChildren<TextMeshProUGUI>();
            foreach (TextMeshProUGUI text in texts)
            {
                if (text.gameObject.name.Contains("Summary"))
                    text.text = ev.Summary;
                // The else belongs to the inner if. Timed events show start and end as HH:mm -
                // HH:mm on a line above the description, and all-day events show the description
                // alone.
                if (text.gameObject.name.Contains("Description"))
                    if (ev.Start.Date == null)
                    {
                        text.text = ConvertToTime(ev.Start.DateTime.Value) + " - " + ConvertToTime(ev.End.DateTime.Value) + "\n";
                        text.text += ev.Description;
                    }
                else
                    text.text = ev.Description;
            }
            counter++;
        }
        // Rebuilds the layout after the frame ends so the new children get sized; lastRefresh is
        // set only when a load reaches this point.
        StartCoroutine(Refresh(verticalLayout));
        image_Loading.SetActive(false);
        lastRefresh = DateTime.Now;
    }

    private DateTime ConvertToDateTime(string date)
    {
        // Expects yyyy-MM-dd, the form of all-day dates; Int32.Parse throws on anything else.
        string[] datesplit = date.Split('-');
        return new DateTime(Int32.Parse(datesplit[0]), Int32.Parse(datesplit[1]), Int32.Parse(datesplit[2]));
    }

    private string ConvertToTime(DateTime dateTime)
    {
        // Pads hour and minute to two digits, e.g. 9 and 5 give 09:05.
        return String.Format("{0:00}:{1:00}", dateTime.Hour, dateTime.Minute);
    }

    private string ConvertFromDatetime(DateTime? date)
    {
        // Returns null when there is no DateTime, as for all-day events. Otherwise it uses the
        // same yyyy-MM-dd form as all-day dates, so the two compare equal.
        if(!date.HasValue)
            return null;
        else
            return String.Format("{0:0000}-{1:00}-{2:00}", date.Value.Year, date.Value.Month, date.Value.Day);
    }

    private string SetDate(string date = null, DateTime? dateT = null)
    {
        DateTime dateTime = new DateTime();
        // The date string wins when given; with neither value, dateT.Value throws.
        if (date == null)
            dateTime = dateT.Value.Date;
        else
            dateTime = ConvertToDateTime(date);
        string s = string.Empty;
        // Today and tomorrow get a localized word. Other days use the English DayOfWeek name, and
        // ToShortDateString follows the current culture.
        if (dateTime.Date == DateTime.Today)
            s = LanguageManager.SetText("Heute", "Today") + ", " + dateTime.ToShortDateString();
        else if (dateTime.Date == DateTime.Today.AddDays(1))
            s = LanguageManager.SetText("Morgen", "Tomorrow") + ", " + dateTime.ToShortDateString();
        else
            s = dateTime.DayOfWeek.ToString() +  ", " + dateTime.ToShortDateString();

        // Only English weekday names are swapped for German ones, because the today and tomorrow
        // words are already localized.
        if(GetJson().language == Languages.deutsch)
        {
            s = s.Replace("Monday", "Montag");
            s = s.Replace("Tuesday", "Dienstag");
            s = s.Replace("Wednesday", "Mittwoch");
            s = s.Replace("Thursday", "Donnerstag");
            s = s.Replace("Friday", "Freitag");
            s = s.Replace("Saturday", "Samstag");
            s = s.Replace("Sunday", "Sonntag");
        }
        return s;
    }
    /// <summary>
    /// Disables the layout group, waits for the end of the frame, forces an immediate rebuild of
    /// its RectTransform, then enables it again.
    /// </summary>
    IEnumerator Refresh(VerticalLayoutGroup lay)
    {
        lay.enabled = false;
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(lay.GetComponent<RectTransform>());
        lay.enabled = true;
    }

}
