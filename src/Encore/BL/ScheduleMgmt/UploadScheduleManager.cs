using System;
using Encore.DAL.Interface;
using Encore.DAL.Interface.EDIBulkImport;
using Encore.DI;
using Encore.Security;
using RI.Encore.Web.Containers.ScheduleMgmt;

namespace Encore.BL.ScheduleMgmt
{
    /// <summary>Upload slots of importing clients: one client a slot of UploadSlotSeconds, uploading UploadSlotCapacityBytes at most.</summary>
    public class UploadScheduleManager
    {
        /// <summary>
        /// The company is read once, when the manager is built. Factory builds a new one for each
        /// caller.
        /// </summary>
        private readonly IEDIImportDataAccess _dataAccess = (IEDIImportDataAccess)DIContext.GetObject("EDIImportDataAccess");
        private readonly int _companyId = SecurityFactory.GetSecurityBaseInstance().CurrentUserCompanyID;

        public static UploadScheduleManager Factory()
        {
            return new UploadScheduleManager();
        }

        private int Setting(string name)
        {
            // int.Parse throws FormatException when the stored setting is not a whole number.
            return int.Parse(((IAppConfigDataAccess)DIContext.GetObject("AppConfigDataAccess")).GetSystemSetting(name));
        }

        private UploadResponse Reservation(AuthToken authToken, string machineID, int slotSeconds)
        {
            return _dataAccess.GetUploadReservation(_companyId, authToken.ClientID, Setting("UploadSlotCapacityBytes"), machineID, slotSeconds);
        }

        /// <summary>The client's slot, reserving the first free one when it has none.</summary>
        public UploadResponse MakeClientUploadReservation(AuthToken authToken, string machineID)
        {
            return Reservation(authToken, machineID, Setting("UploadSlotSeconds"));
        }

        /// <summary>Whether the client has a slot, and the milliseconds until it starts.</summary>
        public bool DoesClientHaveExistingReservation(AuthToken authToken, out int millisecondsUntilReservationStart)
        {
            UploadResponse response = Reservation(authToken, null, 0);
            // A slot that has already started gives 0, not a negative wait. The cast to int holds
            // only waits under about 24.8 days.
            millisecondsUntilReservationStart = response == null ? 0 : (int)Math.Max(0, (response.SlotStart - DateTime.UtcNow).TotalMilliseconds);
            return response != null;
        }

        /// <summary>Accepts an upload while the client's slot runs and its allowance holds the size.</summary>
        public bool TryToInsertComplianceImportJob(AuthToken authToken, int sizeInBytes, out UploadResponse uploadResponse)
        {
            uploadResponse = Reservation(authToken, null, 0);
            // The allowance is used last, so it is never spent on a client without a running slot.
            string reason = uploadResponse == null ? "NoReservation" : uploadResponse.SlotStart > DateTime.UtcNow ? "OutsideReservedSlot"
                : !_dataAccess.UseUploadAllowance(_companyId, authToken.ClientID, sizeInBytes, Setting("UploadSlotCapacityBytes")) ? "SizeAllowanceExceeded" : null;
            uploadResponse = uploadResponse ?? new UploadResponse();
            uploadResponse.Reason = reason;
            // Only an accepted upload lowers the allowance returned: 1,000,000 bytes less an
            // upload of 300,000 leaves 700,000.
            uploadResponse.AllowanceBytes -= reason == null ? sizeInBytes : 0;
            return reason == null;
        }
    }
}
