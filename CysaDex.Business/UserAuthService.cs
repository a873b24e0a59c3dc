/*
 * Reads and replaces the per-user menu permission rows in UserAuth through the shared dal
 * connection. addUserAuthListUseTran is the replace path: it deletes all of a user's rows and
 * inserts the new list inside one transaction on the same dal.db, so either both changes take
 * effect or neither does.
 */
using CysaDex.DbHelper;
using CysaDex.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CysaDex.Business
{
    public class UserAuthService : BaseService<UserAuth>
    {
        public UserAuthService()
        {
            dal = new SqlSugarHelper();
            TableName = "UserAuth";
            ExtendTableName = "UserAuth";
        }

        /// <summary>
        /// 按照用户查询权限
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public List<UserAuth> GetUserAuth(string userName)
        {
            return dal.db.Queryable<UserAuth>().Where(p => p.UserName == userName).ToList();

        }

        /// <summary>
        /// 按照用户查询权限
        /// </summary>
        /// <param name="menuName"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public UserAuth GetEntityByMenuName(string menuName,string userName)
        {
            // Returns null when the user has no row for that menu.
            return dal.db.Queryable<UserAuth>().Where(p => p.MenuName == menuName && p.UserName == userName).First();

        }

        /// <summary>
        /// 添加UserAuth
        /// </summary>
        /// <param name="userAuths"></param>
        /// <returns></returns>
        public bool addUserAuthList(List<UserAuth> userAuths)
        {
            int rows = dal.db.Insertable(userAuths).ExecuteCommand();
            // True only when at least one row was inserted.
            return rows > 0 ? true : false;
        }

        /// <summary>
        /// 清除当前用户
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public bool deleteUserAuth(string userName)
        {
            int resultVal = dal.db.Deleteable<UserAuth>().Where(s => s.UserName.Equals(userName)).ExecuteCommand();
            // True whenever the delete completes, including when the user had no rows to remove,
            // so the transaction's decision rests on the insert.
            return resultVal >= 0 ? true : false;
        }

        /// <summary>
        /// 在事务中替换用户权限
        /// </summary>
        /// <param name="userAuths"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public bool addUserAuthListUseTran(List<UserAuth> userAuths,string userName)
        {
            try
            {
                // Both helper calls use the same dal.db, so they run inside this transaction.
                dal.db.Ado.BeginTran();
                //先清除原有的
                bool a1 = deleteUserAuth(userName);
                //空列表即清除全部权限
                bool a2 = userAuths.Count == 0 || addUserAuthList(userAuths);
                // If the insert reports no rows, the delete is rolled back too, and the user keeps
                // the old permissions.
                if (a1 && a2)
                {
                    dal.db.Ado.CommitTran(); return true;
                }
                else
                {
                    dal.db.Ado.RollbackTran(); return false;
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown after the rollback, so callers must handle it rather
                // than expect a false result.
                dal.db.Ado.RollbackTran();
                throw ex;
            }
        }

    }
}
