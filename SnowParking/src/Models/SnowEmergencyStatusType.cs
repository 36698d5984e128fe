namespace SnowParking.Models
{
    /// <summary>
    /// The stage of a snow emergency, worked out from the notice list; Unknown means the notices
    /// could not be read.
    /// </summary>
    public enum SnowEmergencyStatusType
    {
        NoEmergency,
        ParkingRestrictions,
        SnowEmergencyDeclared,
        SnowEmergencyDay1,
        SnowEmergencyDay2,
        SnowEmergencyDay2Completed,
        SnowEmergencyDay3,
        Unknown
    }
}
