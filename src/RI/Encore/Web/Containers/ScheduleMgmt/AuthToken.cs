namespace RI.Encore.Web.Containers.ScheduleMgmt
{
    /// <summary>Names the importing client that reserves upload slots.</summary>
    public class AuthToken
    {
        public string ClientID { get; set; }
    }
}
