/*
 * Holds data for firmware updates: details of a target interface, each with its own identifier,
 * and the arguments of a progress event that report percentage, message, failure flag and current
 * step.
 */
using System;
using System.IO.Ports;
using WellaVan;

using Reporting;

namespace IxvoLia
{
    public class dfuInterfaceDetails : HIDInterfaceDetails
    {
        public eTarget_CPU CPU;
        public string targetCPUName;
        public ushort targetCPU_ID;
        public ushort targetCPU_Rev;
        public int FlashSize, FlashPageCount, FlashPageSize;
        private Guid _interFaceID;

        public dfuInterfaceDetails()
            : base()
        {
            // Each instance gets a new Guid, which the read-only ID property returns, so two
            // instances never share an ID even with identical details.
            _interFaceID = Guid.NewGuid();
            CPU = eTarget_CPU.UNKNOWN;
            targetCPUName = "";
        }
        public Guid ID
        {
            get { return _interFaceID; }
        }
    }


    public class FirmwareUpdateProgressEventArgs : EventArgs
    {
        public Guid TargetID;
        public float Percentage;
        public string Message;
        /// <summary>
        /// The following actions are possible in the bootloading
        /// </summary>
        public enum FirmwareUpdateAction { Connect, FWBackup, FWErase, FWWrite, FWRead, FWVerify, FWCompleted, FWEraseError, FWWriteError, FWReadError, FWVerifyError, FWTimeOutError };
        public bool Failed;
        public FirmwareUpdateAction Action;

        public FirmwareUpdateProgressEventArgs(Guid TargetID, float Percentage, string Message, bool Failed, FirmwareUpdateAction CurrentAction)
            : base()
        {
            this.Percentage = Percentage;
            // Percentages above 100 are capped, so 120.5 is stored as 100. Values below zero are
            // kept as given.
            if (Percentage > 100.0f) { this.Percentage = 100.0f; }
            this.TargetID = TargetID;
            this.Message = Message;
            this.Failed = Failed;
            Action = CurrentAction;
        }
    }
}
