/*
 * A team of users.
 */
namespace Oblatix.CyveTor.Shared.Entities;

public class Team
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}
