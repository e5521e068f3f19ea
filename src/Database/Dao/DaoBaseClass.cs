/*
 * Empty base for the Dao classes; it holds no state, and its constructor does nothing.
 */
using AlleRel.Database.Beans;
using System.Data.Common;

namespace AlleRel.Database.Dao
{
    public class DaoBaseClass
    {

        public DaoBaseClass()
        {

        }

    }
}
