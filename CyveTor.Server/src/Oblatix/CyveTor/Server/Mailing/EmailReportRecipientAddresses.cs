/*
 * Pairs user ids with e-mail addresses and lists the addresses of archived or inactive users.
 */
using System.Collections.Generic;

namespace Oblatix.CyveTor.Server.Mailing;

public record EmailReportRecipientAddresses(IReadOnlyDictionary<int, string> EmailByUserId, IReadOnlySet<string> ArchivedOrInactiveUserEmails);
