/*
 * Holds looked-up license details: enablement, optional expiry, optional maximum count and a
 * label.
 */
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Licensing;
using Oblatix.CyveTor.Shared.AppSettings;
using System;

internal record LicenseDetails(bool IsEnabled, DateOnly? ExpiryDate, int? MaxCount, string Label);
