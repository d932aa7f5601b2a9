using StringEnum;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class ServiceName : StringEnum<ServiceName>
    {
        public ServiceName()
        {
        }

        // Service source names
        public static readonly ServiceName MobileLogon = Create("PLogNoLogn");
        public static readonly ServiceName Bills = Create("PLogNoBill");
        public static readonly ServiceName Payments = Create("PLogNoPay");
        public static readonly ServiceName Smart = Create("PLogSmart");

        //Below services do not come under pcreferences service
        public static readonly ServiceName JobBooking = Create("NoOJB");
        public static readonly ServiceName BackEndService = Create("NoMeterSubmission"); //For any backend client
    }
}
