/*
 * Holds one company's fields as read from the server, with members in descending score order once
 * built.
 */
using System.Collections.Generic;

namespace CompanyModule
{
    public class Company
    {
        internal int _score;
        internal int _scoreReq;
        internal string _id;
        internal string _name;
        internal string _type;
        internal string _icon;
        internal string _description;

        public List<CompanyMember> _members = new List<CompanyMember>();
    }
}
