/*
 * Message that carries a new snow emergency status; the constructor sets it, and it can still be
 * reassigned later.
 */
namespace SnowParking.Models
{
    public class SnowStatusUpdatedMessage : MessageBase
    {
        public SnowStatusUpdatedMessage(SnowEmergencyStatusType statusType) =>
            SnowEmergencyStatusType = statusType;

        public SnowEmergencyStatusType SnowEmergencyStatusType { get; set; }
    }
}
