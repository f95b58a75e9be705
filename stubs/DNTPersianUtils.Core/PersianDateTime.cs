// Stand-in for the PersianDateTime of the DNTPersianUtils.Core package, which no registry here
// serves: a date and time given in the Persian (Jalali) calendar, read through
// System.Globalization.PersianCalendar.
using System.Globalization;

namespace DNTPersianUtils.Core;

public class PersianDateTime
{
    public PersianDateTime(int year, int month, int day, int hour, int minute, int second)
    {
        DateTime = new PersianCalendar().ToDateTime(year, month, day, hour, minute, second, 0);
    }

    public DateTime DateTime { get; }
}
