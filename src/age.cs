/*
 * Turns facts about a PC and an optional purchase year into an age range in years, plus a list of
 * clues that says what each one showed and whether it counted. Estimate builds the clues in
 * display order: the user's year, processor release year, BIOS date, first Windows install and
 * drive power-on hours. It then takes the first usable basis in that order. LowerBound lets the
 * two date clues raise a shared lower limit through a ref variable that starts at -1.
 * AgeEstimate.Text turns the final range into a short phrase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan {
  /// <summary>One clue about the age of the device, with what it says and how far it is trusted.</summary>
  internal sealed class AgeSource {
    public string Id { get; set; }
    public string Title { get; set; }
    public string Value { get; set; }
    public string Text { get; set; }
    public Confidence Trust { get; set; }
    /// <summary>
    /// Set only on the clues that actually shaped the estimate, so a clue can be readable but not
    /// used.
    /// </summary>
    public bool Used { get; set; }
  }

  /// <summary>Estimated age in years as a range, with the clues it came from.</summary>
  internal sealed class AgeEstimate {
    public AgeEstimate() { Sources = new List<AgeSource>(); }

    /// <summary>
    /// When false, Lo, Mid and Hi stay at 0 and Text reports "unknown"; Estimate leaves it false
    /// for virtual machines without a purchase year and when no clue qualifies.
    /// </summary>
    public bool Known { get; set; }
    public double Lo { get; set; }
    public double Mid { get; set; }
    public double Hi { get; set; }
    public Confidence Trust { get; set; }
    public bool FromUser { get; set; }
    public string Note { get; set; }
    public List<AgeSource> Sources { get; private set; }

    public string Text {
      get {
        if (!Known) return "unknown";
        if (Hi < 1) return "under a year";
        int lo = (int)Math.Round(Lo);
        int hi = (int)Math.Round(Hi);
        // A rounded range of one year or less, or any range from a typed purchase year, is shown
        // as its midpoint: Lo 2.5, Hi 3.5, Mid 3 gives "about 3 years", while Lo 2.4, Hi 4.9 gives
        // "2 to 5 years".
        if (hi - lo <= 1 || FromUser) {
          int mid = (int)Math.Round(Mid);
          if (mid >= 1) return "about " + mid + (mid == 1 ? " year" : " years");
          return "under a year";
        }
        return lo + " to " + hi + " years";
      }
    }
  }

  internal static class AgeModel {
    /// <summary>The date as a year with a fraction, e.g. 2020.5 for early July 2020.</summary>
    public static double Decimal(DateTime t) {
      double days = DateTime.IsLeapYear(t.Year) ? 366 : 365;
      // DayOfYear starts at 1, so midnight on 1 January gives the whole year. Dividing by the
      // length of that year keeps 31 December below the next whole year.
      return t.Year + (t.DayOfYear - 1 + t.TimeOfDay.TotalDays) / days;
    }

    /// <summary>
    /// 365.25 averages in leap years; LowerBound uses this to turn the BIOS and Windows dates into
    /// ages.
    /// </summary>
    public static double Years(DateTime from, DateTime to) { return (to - from).TotalDays / 365.25; }

    public static int? ValidYear(string text, DateTime now) {
      int year;
      // NumberStyles.None accepts digits only, so signs, spaces inside the text and separators
      // fail. Accepted years run from 1995 up to the current year.
      if (!int.TryParse((text ?? "").Trim(), NumberStyles.None, C, out year)) return null;
      return year < 1995 || year > now.Year ? (int?)null : year;
    }

    public static AgeEstimate Estimate(PcFacts f, UserInput input) {
      AgeEstimate est = new AgeEstimate();
      double now = Decimal(f.Now);
      int? bought = input != null ? input.PurchaseYear : null;
      // Example: a processor year of 2019 and a Now of mid-2024 give a cpuAge of about 5.5. A
      // release year later than Now makes the value negative, and the next line drops it.
      double? cpuAge = f.Cpu != null && f.Cpu.Year != null ? now - f.Cpu.Year.Value : (double?)null;
      if (cpuAge != null && cpuAge.Value < 0) cpuAge = null;
      bool virtualMachine = f.Machine != null && f.Machine.IsVirtualMachine;

      AgeSource user = new AgeSource { Id = "user", Title = "Purchase year you entered", Trust = Confidence.High };
      if (bought != null) {
        user.Value = bought.Value.ToString(C);
        // A purchase year before the processor's release year cannot be right, so the text asks
        // the user to check it; cpuAge being non-null guarantees Cpu.Year is set.
        user.Text = "Your answer counts more than every clue below."
          + (cpuAge != null && bought.Value < f.Cpu.Year.Value
            ? " Check it: the " + (f.Cpu.ShortName ?? "processor") + " was first sold in about " + f.Cpu.Year.Value + "."
            : "");
        user.Used = true;
      } else {
        user.Value = "not entered";
        user.Text = "Type the year this " + f.Device + " was bought new and it replaces the estimate. Bought it used? Enter the year it was first sold, if you know it.";
        user.Trust = Confidence.None;
      }
      est.Sources.Add(user);

      AgeSource cpu = new AgeSource { Id = "cpu", Title = "Processor generation" };
      if (f.Cpu != null && f.Cpu.Year != null) {
        cpu.Value = "sold since " + f.Cpu.Year.Value;
        cpu.Text = (f.Cpu.ShortName ?? f.Cpu.Family) + " (" + f.Cpu.Family + "). The " + f.Device + " can't be older than that. The app assumes it was sold within two and a half years after it.";
        cpu.Trust = Confidence.Medium;
        // The processor only drives the estimate when no purchase year was typed and the device is
        // not a virtual machine, matching the second branch of the choice below.
        cpu.Used = bought == null && cpuAge != null && !virtualMachine;
      } else {
        cpu.Value = "not in the table";
        cpu.Text = (f.Cpu != null && f.Cpu.ShortName != null ? f.Cpu.ShortName + " is" : "The processor is") + " not in the app's list of release years, so it isn't used.";
        cpu.Trust = Confidence.None;
      }
      est.Sources.Add(cpu);

      // -1 means no lower limit yet; LowerBound only ever raises it, to a value of 0 or more.
      double lower = -1;
      bool useDates = bought == null && !virtualMachine;
      // The BIOS date is moved back half a year before it becomes a limit, while the Windows date
      // below is used as it is.
      est.Sources.Add(LowerBound(f, cpuAge, "bios", "BIOS (firmware) date", f.Machine != null ? f.Machine.BiosDate : (DateTime?)null, 0.5, useDates,
        "Only a lower limit: a BIOS update makes this date newer than the " + f.Device + ".", ref lower));
      est.Sources.Add(LowerBound(f, cpuAge, "windows", "First Windows installation", f.WindowsFirstInstalled, 0, useDates,
        "Only a hint: a reinstall makes it newer, a drive moved from another PC makes it older.", ref lower));

      DriveFacts drive = f.SystemDrive;
      AgeSource hoursSource = new AgeSource { Id = "drive", Title = "Drive power-on hours" };
      double? hours = drive != null ? drive.PowerOnHours : (double?)null;
      if (hours != null && hours.Value > 0 && hours.Value < 200000) {
        hoursSource.Value = Fmt.N(hours.Value, 0) + " h";
        // Hours divided by 3650 is the age at 10 hours a day. If even that exceeds the processor's
        // age, the drive has run more than a normal schedule allows.
        bool alwaysOn = cpuAge != null && cpuAge.Value > 0.5 && hours.Value / 3650 > cpuAge.Value;
        hoursSource.Text = "That is " + Fmt.Age(hours.Value) + " of running time"
          + (alwaysOn
            ? ", so this " + f.Device + " is on for most of the day, or the drive is older than it."
            : ". At 4 to 10 hours a day it takes " + Span(hours.Value / 3650, hours.Value / 1460) + ".")
          + " A hint only: the drive may have been replaced, and SSDs may not count sleep.";
        hoursSource.Trust = Confidence.Low;
      } else {
        hoursSource.Value = "not readable";
        hoursSource.Text = "The drive or its driver doesn't report its hours without administrator rights.";
        hoursSource.Trust = Confidence.None;
      }
      est.Sources.Add(hoursSource);

      // Bases in order of priority: typed year, processor year narrowed by the dates, dates alone,
      // then drive hours. Only the first that applies is used.
      if (bought != null) {
        est.Known = true;
        est.FromUser = true;
        // Assumes a purchase somewhere in that year: bought 2021 with Now at 2024.5 gives Lo 2.5,
        // Hi 3.5, Mid 3.
        est.Lo = Math.Max(0, now - (bought.Value + 1));
        est.Hi = Math.Max(0, now - bought.Value);
        est.Mid = (est.Lo + est.Hi) / 2;
        est.Trust = Confidence.High;
      } else if (cpuAge != null && !virtualMachine) {
        est.Known = true;
        est.Hi = cpuAge.Value;
        // With a processor age of 5.5 this gives Hi 5.5, Lo 3.0 and Mid 4.5, because the device is
        // assumed to have been sold within 2.5 years of the processor's release.
        est.Lo = Math.Max(0, cpuAge.Value - 2.5);
        est.Mid = Math.Max(0, cpuAge.Value - 1);
        est.Trust = Confidence.Low;
        if (lower >= 0) {
          // A BIOS date 3.8 years old yields a limit of 3.3, so Lo rises from 3.0 to 3.3. Capping
          // at Hi keeps Lo from passing the processor age.
          est.Lo = Math.Min(est.Hi, Math.Max(est.Lo, lower));
          est.Mid = Math.Max(est.Mid, est.Lo);
          est.Trust = Confidence.Medium;
        }
      } else if (lower >= 0 && !virtualMachine) {
        est.Known = true;
        est.Lo = lower;
        est.Mid = lower + 1;
        est.Hi = lower + 2;
        est.Trust = Confidence.Low;
      } else if (hoursSource.Trust == Confidence.Low && !virtualMachine) {
        est.Known = true;
        est.Lo = hours.Value / 3650;
        est.Hi = hours.Value / 1460;
        est.Mid = (est.Lo + est.Hi) / 2;
        est.Trust = Confidence.Low;
        hoursSource.Used = true;
      }
      if (virtualMachine && bought == null) est.Note = "A virtual machine has no age of its own.";
      return est;
    }

    /// <summary>A date that the device can't be younger than; raises the lower limit when it is used.</summary>
    private static AgeSource LowerBound(PcFacts f, double? cpuAge, string id, string title, DateTime? date, double minus, bool use, string text, ref double lower) {
      AgeSource s = new AgeSource { Id = id, Title = title };
      // Rejects missing dates, dates more than a day after Now and years before 1998.
      if (date == null || date.Value > f.Now.AddDays(1) || date.Value.Year < 1998) {
        s.Value = "not reported";
        s.Text = "Windows didn't report a usable date.";
        s.Trust = Confidence.None;
        return s;
      }
      double years = Years(date.Value, f.Now);
      s.Value = date.Value.ToString("MMM yyyy", C);
      s.Trust = Confidence.Low;
      // The 0.1-year margin tolerates small date differences; a date clearly older than the
      // processor is rejected even when the dates aren't being used.
      if (cpuAge != null && years > cpuAge.Value + 0.1) {
        s.Text = "Older than the processor (sold since " + f.Cpu.Year.Value + "), so it belongs to something else and isn't used.";
        s.Trust = Confidence.None;
        return s;
      }
      s.Text = text;
      if (use) {
        // Keeps the largest limit across calls, so the newer of the BIOS and Windows dates wins.
        lower = Math.Max(lower, Math.Max(0, years - minus));
        s.Used = true;
      }
      return s;
    }

    private static string Span(double from, double to) {
      return from.ToString("0.0", C) + " to " + to.ToString("0.0", C) + " years";
    }

    static readonly CultureInfo C = CultureInfo.InvariantCulture;
  }
}
