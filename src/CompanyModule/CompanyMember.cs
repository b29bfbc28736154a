/*
 * Members compare by score in reverse, so sorting lists the highest score first. A null item
 * compares as smaller, so nulls come first.
 */
using System;

namespace CompanyModule
{
    public class CompanyMember : IComparable<CompanyMember>
    {
        internal string _id;
        internal string _name;
        internal int _score;
        internal int _rank;
        internal int _experience;

        internal Company _company;

        public int CompareTo(CompanyMember item)
        {
            if (item == null)
            {
                return 1;
            }

            return (item._score).CompareTo(_score);
        }
    }
}
