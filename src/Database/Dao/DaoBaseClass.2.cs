namespace AlleRel.Database.Dao
{
    public class DaoBaseClass
    {
        public DaoBaseClass()
        {            
        }
    }
}
