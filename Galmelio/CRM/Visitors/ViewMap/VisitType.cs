namespace Galmelio.CRM.Visitors.ViewMap
{
    /// <summary>
    /// The kind of a visit (a visitor row's visittype): 1 a return visit of a visitor who has been here
    /// before, as the check-in of a known visitor writes typeofvisitor 1 (UpdateVisitorPreInvitePreAction).
    /// </summary>
    public enum VisitType
    {
        ReturnVisitor = 1
    }
}
