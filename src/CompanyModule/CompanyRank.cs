/*
 * Holds one rank's name, number and permission flags; unset flags default to false.
 */
namespace CompanyModule
{
    public class CompanyRank
    {
        internal string _name;
        internal int _rank;
        internal bool _canKick;
        internal bool _canPromote;
        internal bool _canDemote;
        internal bool _canInvite;
        internal bool _canAcceptInvite;
        internal bool _canChangeSettings;
    }
}
