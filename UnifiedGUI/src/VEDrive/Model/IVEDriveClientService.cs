/*
 * Client contract to log in and out, run queries, list or remove cached queries, poll completion
 * and fetch content.
 */
using System;

namespace UnifiedGUI.VEDrive.Model
{
    public interface IVEDriveClientService
    {
        bool Login(string name, string password);
        void Logout();
        string GetCachedQueries();
        Tuple<int, string> GetCompletionStatus(int id);
        void RemoveQuery(int id);
        string Query(string query);
        string GetContent(int query_id, string reference);
    }
}
