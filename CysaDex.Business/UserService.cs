/*
 * Manages login accounts in the [User] table: checks a login, changes a password, and removes a
 * user either by flagging IsDelete or by deleting the row. Passwords are compared and stored in
 * the form produced by Secret.DESEncryption, so CheckLogin and EditUser match only values written
 * with that same transform. Login results and password-change failures are recorded through
 * InsertOLog.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using SqlSugar;
using CysaDex.Utility;
using CysaDex.EntityModel;
using CysaDex.DbHelper;
using System.Linq;

namespace CysaDex.Business
{
    public class UserService : BaseService<User>
    {

       private string userNow = System.Configuration.ConfigurationManager.AppSettings["LastUserName"];


        public UserService()
        {
            dal = new SqlSugarHelper();
            // User is a reserved word in SQL Server, so the table name is bracketed.
            TableName = "[User]";
            ExtendTableName = "[User]";
        }
        /// <summary>
        /// 验证用户登录
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool CheckLogin(User user,ref string msg)
        {
            // Only rows with IsDelete "0" can log in, so a user flagged by DeleteIsFixed gets the
            // message that the user does not exist.
            User dbContext = dal.db.Queryable<User>().Where(s => s.UserName.Equals(user.UserName) && s.IsDelete.Equals("0")).First();
            if (dbContext == null)
            {
                // An unknown user returns without an InsertOLog entry; only successful and
                // wrong-password attempts are recorded.
                msg = "该用户不存在";
                   return false; //帐户不存在
            }
            else
            {
                // The comparison is between transformed values, so the stored password must have
                // been written with the same transform.
                string pass = Secret.DESEncryption(user.PassWord);  //加密的密未码
                if (dbContext.PassWord.Equals(pass))
                {
                    msg = "登录成功";
                    InsertOLog(user.UserName, "登录成功", "登录");
                    return true;
                }
                else
                {
                    msg = "密码错误";
                    InsertOLog(user.UserName, "登录失败", "密码错误");
                    return false; //密码错误
                }
            }
        }



        /// <summary>
        /// 判断该名字的用户是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool IsHasTheUserName(string name)
        {
            // There is no IsDelete filter here, so a logically deleted user still counts as
            // existing.
            User par = dal.db.Queryable<User>().Where(s => s.UserName.Equals(name)).First();
            return par == null ? false : true;
        }
        /// <summary>
        /// 获取所有用户
        /// </summary>
        /// <returns></returns>
        public List<User> GetUsers()
        {
            // Sorted by CreateTime ascending, with the oldest account first.
            List<User> users = dal.db.Queryable<User>().Where(s => s.IsDelete.Equals(0)).OrderBy(s => s.CreateTime, OrderByType.Asc).ToList();
            return users;
        }


        /// <summary>
        /// 修改用户
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool EditUser(User user, string oldPassword, ref string msg)
        {
            // This lookup ignores IsDelete, so a flagged user's password can still be changed.
            User par = dal.db.Queryable<User>().Where(s => s.UserName.Equals(user.UserName)).First();
            if (par == null)
            {
                msg = "该用户不存在，修改失败";
                InsertOLog(user.UserName, "修改密码", "该用户不存在，修改失败");
                return false;
            }
            else
            {
                // The old password must match the stored value after the same transform before
                // anything is written.
                if (Secret.DESEncryption(oldPassword).Equals(par.PassWord) == false)
                {
                    msg = "旧密码错误，无法修改";
                    InsertOLog(user.UserName, "修改密码", "旧密码错误，无法修改");
                    return false;
                }

            }
            string pass = Secret.DESEncryption(user.PassWord);  //加密的密未码
            // Only PassWord changes on the row loaded from the database; other fields of the user
            // argument are ignored, so the update writes back the stored values for everything
            // else.
            par.PassWord = pass;
            bool isSure = dal.db.Updateable(par).ExecuteCommand() > 0;
            return isSure;
        }

        /// <summary>
        /// 逻辑删除
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool DeleteIsFixed(string name)
        {
            User par = dal.db.Queryable<User>().Where(s => s.UserName.Equals(name)).First();
            if (par == null)
            {
                return false;
            }
            // The row stays in the table; the IsDelete filter in CheckLogin is what keeps this
            // user from logging in.
            par.IsDelete = "1";
            bool isSure = EditEntity(par);
            return isSure;
        }


        /// <summary>
        /// 物理删除
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool DeleteName(string name)
        {
            // Removes the row whose primary key value equals name, unlike DeleteIsFixed, which
            // keeps the row.
            bool result = dal.db.GetSimpleClient<User>().DeleteById(name);
            return result;
        }
    }
}
