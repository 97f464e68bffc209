/*
 * Offers only the inherited DaoBase operations for roles.
 */
using DataAccess.Model;

namespace DataAccess.Dao
{
    public class RoleDao : DaoBase<Role>
    {
    }
}
