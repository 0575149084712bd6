/*
 * Keeps one SQLite database file in the personal folder and stores Feed and Live items in it
 * through one static async connection. CreateDDBB builds the tables. When that fails on a file
 * that already exists, it deletes the file and tries once more. CreateTables also adds an IsNew
 * column to older tables, and GetItems calls CreateTables before every read. Most methods block on
 * the async connection with Wait or Result instead of awaiting it, so their database work is done
 * when they return.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElneVik.Classes
{
    /// <summary>
    /// Database manager class
    /// </summary>
    public class DDBB
    {
        /// <summary>
        /// Backing field for the shared instance, created on the first read of RenriNoDDBB and kept
        /// from then on; instances hold no data of their own, since the path and connection are
        /// static.
        /// </summary>
        private static DDBB _RenriNoDDBB = null;
        public static DDBB RenriNoDDBB
        {
            get
            {
                if (_RenriNoDDBB == null)
                {
                    _RenriNoDDBB = new DDBB();
                }
                return _RenriNoDDBB;
            }
        }
        //Connection
        private static string SQLitePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/renrino.sqlite";
        /// <summary>
        /// One connection shared by every instance and static method; the second argument makes
        /// sqlite-net store DateTime values as ticks.
        /// </summary>
        public static SQLiteAsyncConnection db = new SQLiteAsyncConnection(SQLitePath, true);

        /// <summary>
        /// Both branches call CreateTables, but only an existing file gets a fallback: the error is
        /// logged, the file deleted and the tables built once more in a new file. A failure in that
        /// last attempt is only logged, so the method returns without tables, while a failure on a
        /// missing file goes straight to the caller.
        /// </summary>
        public void CreateDDBB()
        {
            try
            {
                if (!System.IO.File.Exists(SQLitePath))
                {
                    CreateTables();
                }
                else
                {
                    try
                    {
                        CreateTables();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteExceptionLogging($"Database couldn't be initialized, deleting...", ex);
                        DeleteDDBB();
                        try
                        {
                            CreateTables();
                        }
                        catch (SQLiteException sqlEx)
                        {
                            Logging.WriteExceptionLogging(sqlEx);
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Creates each table only when sqlite_master has no entry of that name, then makes sure
        /// both tables have an IsNew column, so a file made before that column existed gains it.
        /// Errors are logged and rethrown, which is what lets CreateDDBB fall back to deleting the
        /// file.
        /// </summary>
        public void CreateTables()
        {
            try
            {
                //Create Tables if not exists
                if (!TableExists<Feed>())
                {
                    db.CreateTableAsync<Feed>().Wait();
                }
                if (!TableExists<Live>())
                {
                    db.CreateTableAsync<Live>().Wait();
                }

                CheckTableColumnAndCreateIfNotExists<Feed>("IsNew", typeof(bool));
                CheckTableColumnAndCreateIfNotExists<Live>("IsNew", typeof(bool));
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the table's columns through GetTableInfoAsync and adds the named one with ALTER
        /// TABLE only when it is absent. The SQL type follows the .NET type: bool and int become
        /// INTEGER, double becomes REAL, anything else TEXT; for example ("IsNew", typeof(bool)) on
        /// Feed runs ALTER TABLE Feed ADD COLUMN IsNew INTEGER. When the column exists nothing
        /// runs, so repeated calls are harmless.
        /// </summary>
        public void CheckTableColumnAndCreateIfNotExists<T>(string columnName, Type type)
        {
            var columns = db.GetTableInfoAsync(typeof(T).Name).Result;

            if (!columns.Any(x => x.Name == columnName))
            {
                var columnType = "TEXT";
                if (type == typeof(bool))
                {
                    columnType = "INTEGER";
                }

                if (type == typeof(bool))
                {
                    columnType = "INTEGER";
                }

                if (type == typeof(int))
                {
                    columnType = "INTEGER";
                }

                if (type == typeof(double))
                {
                    columnType = "REAL";
                }
                string query = $"ALTER TABLE {typeof(T).Name} "
                                    + $"ADD COLUMN {columnName} {columnType};";
                // The ALTER TABLE runs synchronously on the connection behind the async one.
                var cmd = db.GetConnection().CreateCommand(query);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The table name is the class name, as sqlite-net uses by default; ExecuteScalar gives
        /// null when no row matches, so null means the table is missing.
        /// </summary>
        public static bool TableExists<T>()
        {
            return db.GetConnection().CreateCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=?", typeof(T).Name).ExecuteScalar<string>() != null;
        }
        
        /// <summary>
        /// CreateTables runs first so the read cannot fail on a missing table; the task returned is
        /// already complete, so awaiting it hands back the list at once. Errors are logged and
        /// rethrown.
        /// </summary>
        public Task<List<T>> GetItems<T>() where T : new()
        {
            try
            {
                RenriNoDDBB.CreateTables();
                var task = db.Table<T>().ToListAsync();

                task.Wait();
                return task;
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionLogging(ex);
                //Something went wrong. Probably we need to delete and re-create the database!
                throw;
            }
        }
            
        /// <summary>
        /// Keeps one item per Id, drops items with an empty Title or Link, and skips any Id already
        /// stored, so only new rows are inserted and existing rows stay unchanged. Example: two
        /// items with Id 5 plus one with an empty Link leave one Id 5 item, and if 5 is stored the
        /// result is 0. Each item costs one blocking lookup; the insert runs in one transaction and
        /// returns the inserted count.
        /// </summary>
        public async Task<int> InsertUpdateAll(List<Feed> feeds)
        {
            try
            {
                //Check feeds
                List<Feed> feeds2Send = feeds.Distinct(new FeedComparerById()).Where(feed => !string.IsNullOrEmpty(feed.Title)
                                                                                             && !string.IsNullOrEmpty(feed.Link)
                                                                                             && db.Table<Feed>().Where(s => s.Id.Equals(feed.Id)).FirstOrDefaultAsync().Result == null
                                                                             ).ToList();
                return await db.InsertAllAsync(feeds2Send, true);
            }
            catch (SQLiteException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the rows with IsNew set, clears the flag in memory and writes them back in one
        /// transaction; with no such rows the update list is simply empty.
        /// </summary>
        public void MarkAllFeedsAsRead()
        {
            try
            {
                var feedsNew = db.Table<Feed>().Where(s => s.IsNew == true).ToListAsync().Result;
                feedsNew.ForEach(x => x.IsNew = false);

                db.UpdateAllAsync(feedsNew, true).Wait();

            }
            catch (SQLiteException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Two passes over the same distinct items with a Title and Link. The first inserts items
        /// whose Id is not in the Live table. The second looks each Id up again, so rows just
        /// inserted are found too but compare equal, and keeps items whose PublicationDate, EndDate
        /// or Link differ from the stored row, which UpdateAllAsync then writes. Only the insert
        /// count is returned, not the number updated.
        /// </summary>
        public async Task<int> InsertUpdateAll(List<Live> feeds)
        {
            try
            {
                //Check feeds
                List<Feed> feeds2Send = feeds.Distinct(new FeedComparerById()).Where(feed => !string.IsNullOrEmpty(feed.Title)
                                                                                             && !string.IsNullOrEmpty(feed.Link)
                                                                                             && db.Table<Live>().Where(s => s.Id.Equals(feed.Id)).FirstOrDefaultAsync().Result == null
                                                                             ).ToList();
                var totalItems = await db.InsertAllAsync(feeds2Send, true);

                //Check feeds
                List<Feed> feeds2Send2 = feeds.Distinct(new FeedComparerById()).Where(feed => {
                    if (string.IsNullOrEmpty(feed.Title) || string.IsNullOrEmpty(feed.Link))
                    {
                        return false;
                    }
                    //Check if update data
                    Live updateFeed = db.Table<Live>().Where(s => s.Id.Equals(feed.Id)).FirstOrDefaultAsync().Result;
                    if (updateFeed != null)
                    {
                        bool resultCheck = false;
                        // Example: a stored EndDate of 18:00 against an incoming 19:00 sets
                        // resultCheck, so the item is updated; Title is not compared, so a title
                        // change alone is not written.
                        if (updateFeed.PublicationDate != ((Live)feed).PublicationDate)
                        {
                            resultCheck = true;
                        }
                        if (updateFeed.EndDate != ((Live)feed).EndDate)
                        {
                            resultCheck = true;
                        }
                        if (updateFeed.Link != ((Live)feed).Link)
                        {
                            resultCheck = true;
                        }
                        return resultCheck;
                    }
                    else
                    {
                        return false;
                    }
                }).ToList();
                await db.UpdateAllAsync(feeds2Send2, true);
                
                return totalItems;
            }
            catch (SQLiteException ex)
            {
                throw ex;
            }
        }

        //Insert when there is  new data. If exists, the data will be updated
        public Feed InsertUpdateData<T>(T data, bool UpdateValues) where T : Feed
        {
            try
            {
                // Branches on the runtime type, not on T: a Feed goes to the Feed table, a Live to
                // the Live table, and any other subclass returns null without touching the
                // database. A new Id is inserted and data returned; otherwise the stored row is
                // returned, with Read, Favourite and IsNew copied from data only when UpdateValues
                // is true.
                if(data.GetType() == typeof(Feed))
                {
                    //Check if object already exists
                    var exists = db.Table<Feed>().Where(s => s.Id.Equals(data.Id));
                    // The lookup runs through Task.Run and is waited on, so the caller blocks
                    // until the row is read.
                    Task<Feed> existsFeed = Task.Run(() => exists.FirstOrDefaultAsync());
                    existsFeed.Wait();

                    if (existsFeed.Result == null)
                    {
                        //Use await with async methods
                        db.InsertAsync(data).Wait();
                        return data;
                    }
                    else
                    {
                        if (UpdateValues)
                        {
                            existsFeed.Result.Read = data.Read;
                            existsFeed.Result.Favourite = data.Favourite;
                            existsFeed.Result.IsNew = data.IsNew;
                        }
                        // The stored row is written even when UpdateValues is false, and a failure
                        // here is only logged, so the stored row is still returned.
                        Task<int> updateTask = db.UpdateAsync(existsFeed.Result);
                        try
                        {
                            updateTask.Wait();
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteExceptionLogging(ex);
                        }
                        return existsFeed.Result;
                    }
                }
                else if(data.GetType() == typeof(Live))
                {
                    //Check if object already exists
                    var exists = db.Table<Live>().Where(s => s.Id.Equals(data.Id));
                    Task<Live> existsFeed = Task.Run(() => exists.FirstOrDefaultAsync());
                    existsFeed.Wait();

                    if (existsFeed.Result == null)
                    {
                        //Use await with async methods
                        db.InsertAsync(data).Wait();
                        return data;
                    }
                    else
                    {
                        if (UpdateValues)
                        {
                            existsFeed.Result.Read = data.Read;
                            existsFeed.Result.Favourite = data.Favourite;
                            existsFeed.Result.IsNew = data.IsNew;
                        }
                        Task<int> updateTask = db.UpdateAsync(existsFeed.Result);
                        try
                        {
                            updateTask.Wait();
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteExceptionLogging(ex);
                        }
                        return existsFeed.Result;
                    }
                }
                return null;
            }
            catch (SQLiteException ex)
            {
                throw ex;
            }
        }
            
        //Clear DDBB
        public void ClearDDBB()
        {
            // Empties only the Feed table; the Live table and the file stay in place.
            try
            {
                //Feed
                string query = $"DELETE FROM Feed;";
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                db.ExecuteAsync(query);
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                // This call is waited on, so the delete has finished before the method returns,
                // and any error is rethrown.
                Task<int> feedTask = Task.Run(() => db.ExecuteAsync(query));
                feedTask.Wait();
            }
            catch
            {
                //Something went wrong. Probably we need to delete and re-create the database!
                throw;
            }
        }

        public void DeleteDDBB()
        {
            // Does nothing when there is no file.
            if (System.IO.File.Exists(SQLitePath))
            {
                // The static connection is closed first, so the retry in CreateDDBB opens the new
                // file instead of writing to the deleted one.
                db.CloseAsync().Wait();
                System.IO.File.Delete(SQLitePath);
            }
        }

        public bool DoesDatabaseExist()
        {
            // Checks only that the file is present, not that its tables exist.
            return System.IO.File.Exists(SQLitePath);
        }
    }
}
