namespace Encore.EDI.DataContainers
{
    /// <summary>The second form of the list: inactive items too, with their state.</summary>
    public class PhysicianListItem2 : PhysicianListItem
    {
        public bool IsActive { get; set; }
    }
}
