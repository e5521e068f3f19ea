/*
 * Plain data holder for one user row; only id and clientprogramrole are integers, and the rest are
 * strings.
 */
namespace AlleRel.Database.Beans
{
    public class BeanUserInfo
    {
        public int id { set; get; }


        public string username { set; get; }


        public string userpwd { set; get; }


        public string userid { set; get; }


        public string status { set; get; }

        public int clientprogramrole { set; get; }


    }
}
