/*
 * Lists one enumeration of ability messages, including request members such as RequestHiding,
 * RequestUsable and RequestDischarge placed before related ones like ApproveHiding or Usable.
 */
namespace SelveRa.EvbeLia
{
    public static class CharacterMessages
    {
        /// <summary>
        /// Values are implicit and follow declaration order, so inserting a member shifts the
        /// number of every member after it, which changes any value stored as a number.
        /// </summary>
        public enum AbilityMessages
        {
            RequestHiding,
            ApproveHiding,
            BlockHiding,
            CannotHide,
            CanHide,
            NoEquipment,
            RequestUsable,
            Usable,
            RequestDischarge,
            StopDischarge,
            DischargeCompleted,
            RequestDieFromSuicide,
            Died,
            Suiciding,
            Freeing,
            StopSuicide,
            StopFree,
            InstantFree,
            EquipmentActionStatus,
            EquipmentAimingElement,
            EquipmentNotInUse,
            EquipmentShooting,
            StartIllegalAction,
            FinishIllegalAction,
            FinishIllegalActionWithDelay,
            NoAnswer,
            FlippingSkeleton,
            StartTeleporting,
            FinishTeleporting,
            RequestLightdriveStatus,
            LightdriveNormal,
            LightdriveControlled,
            PauseGame,
            ResumeGame,
        }
    }
}
