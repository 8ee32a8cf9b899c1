/*
 * A user's custom work time settings, with the large context that holds its fixed work times.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class CustomWorkTimeSetting
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public FixedLargeContext? FixedLargeContext { get; set; }
}
