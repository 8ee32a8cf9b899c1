/*
 * The time entry that the local tagged time asks for: one per ConnectWise member, charge target,
 * day, billable flag and notes, with the summed duration. ToTimeEntry makes the ConnectWise entry
 * of it, starting at the day's midnight (the time as it stands, marked UTC) and lasting the
 * duration.
 */
using Connectwise.Model;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Sync.LocalTime;

public record LocalTimeEntry(
    string ConnectWiseUserId,
    int? ChargeToId,
    TimeEntry.ChargeToTypeEnum? ChargeToType,
    DateOnly Date,
    bool Billable,
    string? Notes,
    TimeSpan Duration)
{
    public static TimeEntry ToTimeEntry(LocalTimeEntry entry)
    {
        var start = entry.Date.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
        return new TimeEntry
        {
            Member = new MemberReference { Identifier = entry.ConnectWiseUserId },
            ChargeToId = entry.ChargeToId,
            ChargeToType = entry.ChargeToType,
            TimeStart = start,
            TimeEnd = start + entry.Duration,
            ActualHours = entry.Duration.TotalHours,
            BillableOption = entry.Billable ? TimeEntry.BillableOptionEnum.Billable : TimeEntry.BillableOptionEnum.DoNotBill,
            Notes = entry.Notes
        };
    }
}
