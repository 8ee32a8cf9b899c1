/*
 * The plug-in's data of a tag combination: the ConnectWise item (service ticket, project ticket or
 * charge code) that time with the tag is booked to, whether it is billable, and the notes that the
 * time entry carries.
 */
using Connectwise.Model;

namespace CyveTor.Server.Plugins.ConnectWisePSA.DataAccess.Models;

public record ConnectWiseTagCombinationCustomData(
  int ChargeToId,
  TimeEntry.ChargeToTypeEnum ChargeToType,
  bool Billable,
  string? Notes);
