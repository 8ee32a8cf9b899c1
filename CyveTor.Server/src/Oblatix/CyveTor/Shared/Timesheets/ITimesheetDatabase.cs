/*
 * The timesheets store, a collaborator of UserService.
 */
namespace Oblatix.CyveTor.Shared.Timesheets;

public interface ITimesheetDatabase;
