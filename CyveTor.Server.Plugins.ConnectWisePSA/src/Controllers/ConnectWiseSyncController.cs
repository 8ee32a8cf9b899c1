/*
 * POST ui-api/connectwise/sync: runs the ConnectWise sync now for the signed-in user alone.
 */
using CyveTor.Server.Plugins.ConnectWisePSA.Sync;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace CyveTor.Server.Plugins.ConnectWisePSA.Controllers;

[Authorize]
[Route("ui-api/connectwise")]
public class ConnectWiseSyncController(SyncService syncService) : Controller
{
    [HttpPost("sync")]
    public async Task<IActionResult> Sync(CancellationToken cancellationToken)
    {
        await syncService.SyncActivitiesToConnectWise(cancellationToken).ConfigureAwait(false);
        return NoContent();
    }
}
