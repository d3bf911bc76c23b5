/*
 * Enumerations for the lifespan assessment: confidence levels, processor support, the parts a PC
 * is judged on, repair advice, the overall verdict and the Windows 11 upgrade state.
 */
namespace LanmeLio.Lifespan
{
    internal enum Confidence
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }

    internal enum CpuSupport
    {
        Unknown = 0,
        Yes = 1,
        Likely = 2,
        No = 3
    }

    /// <summary>
    /// SavedCheck.From looks up Stability to decide whether the crash count is known well enough to
    /// keep.
    /// </summary>
    internal enum PartId
    {
        Body = 0,
        Processor = 1,
        Windows = 2,
        Battery = 3,
        Drive = 4,
        Memory = 5,
        Space = 6,
        Stability = 7
    }

    internal enum RepairAdvice
    {
        NeedInput = 0,
        Repair = 1,
        Even = 2,
        Replace = 3
    }

    internal enum Verdict
    {
        NotEnoughData = 0,
        Keep = 1,
        ReplaceBattery = 2,
        Upgrade = 3,
        ReplaceSoon = 4
    }

    internal enum Win11State
    {
        Running = 0,
        Ready = 1,
        Settings = 2,
        NotSupported = 3,
        Unknown = 4
    }
}
