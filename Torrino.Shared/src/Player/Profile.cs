/*
 * Keeps one channel's schedule of profile items. The items come from an IDataSource or from Add
 * calls, are kept in start order by ProfileItemSorter, and are written to a tab-separated text
 * file. CurrentProfile walks the list in order and picks the last item whose start has passed
 * today, recording its position in CurrentIndex. PlaylistDuration measures the gap from an item to
 * the one after it in the list, so both methods depend on the list being sorted first. Failures
 * are logged through LogWriter rather than thrown, and lookups that find nothing return a new
 * empty ProfileItem.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using Torrino.Shared.Common;
using Torrino.Shared.Utilities;
using Torrino.Shared.Logging;
using Torrino.Shared.Database;


namespace Torrino.Shared.Player
{
	public class Profile
    {
        #region Properties

        /// <summary>
        /// The current actual (wholly) index into the profile items
        /// </summary>
        public int CurrentIndex { get; private set; }

        /// <summary>
        /// The root directory for the player
        /// </summary>
        public string RootDirectory { get; set; }

        /// <summary>
        /// Set only in the constructor; it tags every log line this class writes.
        /// </summary>
        public int ChannelIndex { get; }

        #endregion

        /// <summary>
        /// The list of actual (wholly) profiles [Timetable] / [Playlist]
        /// </summary>
        public List<ProfileItem> Items = new List<ProfileItem>();

        /// <summary>
        /// the list of profiles for the week each day is a list of profile items
        /// </summary>
		public List<List<ProfileItem>> Week = new List<List<ProfileItem>>();

        #region Initialization

        public Profile(int channelIndex, string rootDirectory)
        {
            try
            {
                // Assigned before the directory check so that the log line in the catch below
                // carries the right channel even when construction fails.
                ChannelIndex = channelIndex;
                // A missing directory throws into the catch below, so the constructor never fails
                // outward; the object is still created, with RootDirectory left null.
                if (Directory.Exists(rootDirectory))
                {
                    // Ensures the stored root always ends with the separator.
                    if (!rootDirectory.EndsWith(Folders.DirSeperator, StringComparison.Ordinal))
                        rootDirectory += Folders.DirSeperator;
                    RootDirectory = rootDirectory;
                }
                else
                    throw new Exception("Profile cannot be initialised as the root directory does not exist");
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(ChannelIndex, "Profile() " + er, LogMode.Error, SourceThread.Player);
            }
        }

        #endregion

        #region Public methods

        #region Creation / Administration

        /// <summary>
        /// Returns one name per item, in current list order; an empty list gives an empty array.
        /// </summary>
        public string[] ProfileNames()
        {
            string[] names = new string[Items.Count];

            for (int x = 0; x < Items.Count; x++)
                names[x] = Items[x].PlaylistName;

            return names;
        }

        /// <summary>
        /// Appends as given, without computing SortNumber or re-sorting as the other overload does,
        /// so call Sort afterwards if order matters.
        /// </summary>
        public void Add(ProfileItem profile)
        {
            Items.Add(profile);
        }

        #endregion

        #region File access methods

        /// <summary>
        /// Adds a new (unsaved) item to the (loaded) items list
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="profilePlaylist"></param>
        /// <param name="shuffle"></param>
        /// <param name="startDate"></param>
        /// <param name="startTime"></param>
		public void Add(string profileName, string profilePlaylist, bool shuffle, DateTime startDate, DateTime startTime, ProfileResumeType resumeProfile, DateTime resumeProfileTime)
        {
            ProfileItem item = new ProfileItem();

            item.Id = Guid.NewGuid();
            item.PlaylistName = profileName;
            item.PlaylistFileName = profilePlaylist;
            item.Shuffle = shuffle;
            item.StartDate = startDate;
            item.StartTime = startTime;
			item.ResumeProfile = resumeProfile;
			item.ResumeProfileTime = resumeProfileTime;
            // Joins the start date as yyyyMMdd and the start time as HHmmss into a 14-digit
            // number, so a later start always gives a larger value. For example, March 5 at
            // 14:30:00 yields yyyy0305143000. Int64 is needed because 14 digits exceed Int32.
            item.SortNumber = Convert.ToInt64(startDate.ToString("yyyyMMdd") + startTime.ToString("HHmmss"));

			Items.Add(item);

            // Re-sorting puts the new item in its chronological place, which CurrentProfile and
            // PlaylistDuration rely on when reading neighbours by position.
            Sort(PlaylistSortType.ProfileItem);
        }

        /// <summary>
        /// Changes only the first item whose Id matches; if none matches, nothing happens.
        /// </summary>
        public void Update(Guid id, string profileName, string profilePlaylist, bool shuffle, DateTime startDate, DateTime startTime, ProfileResumeType resumeType, DateTime resumeTime)
        {
			foreach (ProfileItem i in Items)
			{
				if (i.Id != id)
					continue;

				// The item is given a fresh Id, so the id passed in no longer finds it afterwards.
				i.Id = Guid.NewGuid();
				i.PlaylistName = profileName;
				i.PlaylistFileName = profilePlaylist;
				i.Shuffle = shuffle;
				i.StartDate = startDate;
				i.StartTime = startTime;
				i.ResumeProfile = resumeType;
				i.ResumeProfileTime = resumeTime;
				// Recomputed as in Add, but the list is not re-sorted here, so call Sort before
				// relying on order.
				i.SortNumber = Convert.ToInt64(startDate.ToString("yyyyMMdd") + startTime.ToString("HHmmss"));

				break;
			}	
        }

        /// <summary>
        /// Removes only the first match; returning straight after RemoveAt also avoids walking
        /// indexes that have just shifted.
        /// </summary>
        public void Remove(Guid id)
        {
            for (int x = 0; x < Items.Count; x ++)
            {
                ProfileItem item = Items[x];

                if (item.Id == id)
                {
                    Items.RemoveAt(x);
                    return; 
                }
            }
        }

        /// <summary>
        /// Saves the profile items currently in the collection to a file.
        /// </summary>
        /// <param name="profileFolder"></param>
        /// <param name="channelIndex"></param>
        /// <param name="profileFileName"></param>
        public void Save(string profileFolder, int channelIndex, string profileFileName)
        {
            try
            {
                // The file goes to profileFolder/channelIndex/profileFileName; the channelIndex
                // parameter chooses the subfolder, while errors are logged under the ChannelIndex
                // property.
                if (!Directory.Exists(profileFolder))
                    Directory.CreateDirectory(profileFolder);

                if (!profileFolder.EndsWith(Folders.DirSeperator, StringComparison.Ordinal))
                    profileFolder += Folders.DirSeperator;

                if (!Directory.Exists(profileFolder + channelIndex.ToString()))
                    Directory.CreateDirectory(profileFolder + channelIndex.ToString());

                // Any earlier file is removed so the new file holds only the items written below.
                if (File.Exists(profileFolder + channelIndex.ToString() + Folders.DirSeperator + profileFileName))
                    File.Delete(profileFolder + channelIndex.ToString() + Folders.DirSeperator + profileFileName);

                using (StreamWriter w = new StreamWriter(profileFolder + channelIndex.ToString() + Folders.DirSeperator + profileFileName))
                {
                    foreach (ProfileItem i in Items)
                    {
                        // Null entries are skipped. Items starting on an earlier day give a
                        // smaller yyMMdd number and are dropped, while items starting today are
                        // kept whatever their time.
                        if (i == null)
                            continue;

                        // dont save old Items
                        if (Convert.ToInt32(i.StartDate.ToString("yyMMdd")) < Convert.ToInt32(DateTime.Now.ToString("yyMMdd")))
                            continue;

						// Writes one line per item with tab-separated fields: Id, name, file,
						// Shuffle, start date, start time, resume type as its integer value, and
						// resume time. A tab inside a name or file name would add a column. In
						// .NET custom formats, '/' and ':' take the current culture's separators.
						w.WriteLine(i.Id.ToString() + "\t" + i.PlaylistName + "\t" + i.PlaylistFileName + "\t" + i.Shuffle.ToString() + "\t" + i.StartDate.ToString("dd/MM/yyyy") + "\t" + i.StartTime.ToString("HH:mm:ss") + "\t" + Convert.ToInt32(i.ResumeProfile).ToString() + "\t" + i.ResumeProfileTime.ToString("HH:mm:ss"));
                    }
                }
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(ChannelIndex, "Save() " + er, LogMode.Error, SourceThread.Player);
            }
        }

        #endregion

        #region Accessor methods

		/// <summary>
		/// Determines the current profile from the profile items list
		/// </summary>
		public ProfileItem CurrentProfile(bool sortUserProfile)
        {
            // Returned unchanged when no item qualifies, and in that case CurrentIndex keeps its
            // previous value.
            ProfileItem profile = new ProfileItem();

            // Sort the Item collection
            if (sortUserProfile)
                Sort(PlaylistSortType.ProfileItem);

            try
            {
                for (int x = 0; x < Items.Count; x++)
                {
                    ProfileItem item = Items[x];
                    if (item == null)
                        continue;

                    // Builds year plus zero-padded day of year, so day 64 becomes "064" and the
                    // YYYYDDD integers compare in date order.
                    int itemDate = Convert.ToInt32(item.StartDate.Year.ToString() + item.StartDate.DayOfYear.ToString("000"));
                    int todayDate = Convert.ToInt32(DateTime.Now.Year.ToString() + DateTime.Now.DayOfYear.ToString("000"));

                    // we dont want tomorrows profile
                    if (itemDate > todayDate)
                        continue;

					// Both sides are cut to a time string and parsed back, which gives today's
					// date with that time, so only time of day is compared, even for items from
					// earlier days. Because each match overwrites the last, the final qualifying
					// item in list order wins. For example, with items at 06:00, 12:00 and 18:00
					// and the time now 13:00, the 12:00 item is returned and CurrentIndex becomes
					// 1.
					if (Convert.ToDateTime(item.StartTime.ToString("HH:mm:ss")) <= Convert.ToDateTime(DateTime.Now.ToString("HH:mm:ss")))
					{
						profile = item;

						CurrentIndex = x;
					}                
                }
                return profile;
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(ChannelIndex, "Profile() " + er, LogMode.Error, SourceThread.Player);
                return profile;
            }
        }

		/// <summary>
		/// Returns the playlist duration in seconds
		/// </summary>
		/// <param name="profileId"></param>
		/// <param name="useError"></param>
		/// <returns></returns>
		public int PlaylistDuration(int profileId, bool useError)
		{
			// Stays 0 when no item has the given ProfileId, so the first item is measured instead.
			int thisIndex = 0;

			try
			{
				if (Items == null)
				{
					LogWriter.WriteLine(ChannelIndex, "PlaylistDuration no profile.", LogMode.Warning, SourceThread.Player);
					// The fallback for an empty or missing list is 8 hours, which is 28800
					// seconds.
					return Convert.ToInt32(TimeSpan.FromHours(8).TotalSeconds);
				}

				if (Items.Count == 0)
				{
					LogWriter.WriteLine(ChannelIndex, "PlaylistDuration no profile count.", LogMode.Warning, SourceThread.Player);
					return Convert.ToInt32(TimeSpan.FromHours(8).TotalSeconds);
				}

				for (int x = 0; x < Items.Count; x++)
				{
					if (profileId != Items[x].ProfileId)
						continue;

					thisIndex = x;
					break;
				}

				ProfileItem thisItem = Items[thisIndex];

				// When the found item is last in the list, this placeholder stands in as the next
				// item; if its ProfileId is 0, the end-of-day time below is kept.
				ProfileItem nextItem = new ProfileItem();
				if (Items.Count > thisIndex + 1)
				{
					nextItem = Items[thisIndex + 1];
				}

				int thisTime = TimeUtils.FormatToSeconds(thisItem.StartTime.ToString("HH:mm:ss"));
				int nextTime = TimeUtils.FormatToSeconds("23:59:59");

				if (nextItem.ProfileId != 0)
				{
					nextTime = TimeUtils.FormatToSeconds(nextItem.StartTime.ToString("HH:mm:ss"));
				}

				if (useError)
				{
					// useError adds 360 seconds of margin. For example, starts 7200 seconds apart
					// give 7200, or 7560 with useError.
					return nextTime - thisTime + 360;

				}

				return nextTime - thisTime;
			}
			catch (Exception er)
			{
				LogWriter.WriteLine(ChannelIndex, "PlaylistDuration() " + er.Message, LogMode.Error, SourceThread.Player);
				return Convert.ToInt32(TimeSpan.FromHours(8).TotalSeconds);
			}
		}

		/// <summary>
		/// Returns the playlist duration in seconds
		/// </summary>
		/// <param name="items"></param>
		/// <param name="profileId"></param>
		/// <param name="useError"></param>
		/// <returns></returns>
		public int PlaylistDuration(List<ProfileItem> items, int profileId, bool useError)
		{
			// Follows the same steps as the overload above, but over the caller's list instead of
			// Items; that list's order decides which item counts as the next one.
			int thisIndex = 0;

			try
			{
				if (items == null)
				{
					LogWriter.WriteLine(ChannelIndex, "PlaylistDuration(profileId) no profile.", LogMode.Warning, SourceThread.Player);
					return Convert.ToInt32(TimeSpan.FromHours(8).TotalSeconds);
				}

				if (items.Count == 0)
				{
					LogWriter.WriteLine(ChannelIndex, "PlaylistDuration(profileId) no profile count.", LogMode.Warning, SourceThread.Player);
					return Convert.ToInt32(TimeSpan.FromHours(8).TotalSeconds);
				}

				for (int x = 0; x < items.Count; x++)
				{
					if (profileId != items[x].ProfileId)
						continue;

					thisIndex = x;
					break;
				}

				ProfileItem thisItem = items[thisIndex];

				ProfileItem nextItem = new ProfileItem();
				if (items.Count > thisIndex + 1)
				{
					nextItem = items[thisIndex + 1];
				}

				int thisTime = TimeUtils.FormatToSeconds(thisItem.StartTime.ToString("HH:mm:ss"));
				int nextTime = TimeUtils.FormatToSeconds("23:59:59");

				if (nextItem.ProfileId != 0)
				{
					nextTime = TimeUtils.FormatToSeconds(nextItem.StartTime.ToString("HH:mm:ss"));
				}

				if (useError)
				{
					return nextTime - thisTime + 360;

				}

				return nextTime - thisTime;
			}
			catch (Exception er)
			{
				LogWriter.WriteLine(ChannelIndex, "PlaylistDuration(profileId) " + er.Message, LogMode.Error, SourceThread.Player);
				return Convert.ToInt32(TimeSpan.FromHours(8).TotalSeconds);
			}
		}

        public ProfileItem SelectProfile(int profileIndex)
        {
            ProfileItem profile = new ProfileItem();

            try
            {
                // An index outside the list throws into the catch, which logs it and returns the
                // empty item.
                return Items[profileIndex];
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(ChannelIndex, "SelectProfile() " + er, LogMode.Error, SourceThread.Player);

                return profile;
            }
        }

		public ProfileItem SelectProfileByProfile_Id(int profileId)
		{
			ProfileItem profile = new ProfileItem();

			try
			{
				foreach (ProfileItem i in Items)
				{
					profile = i;

					if (profileId == profile.ProfileId)
						return profile;
				}

				// Resetting here means a failed search returns a new empty item rather than the
				// last item visited.
				profile = new ProfileItem();

				return profile;
			}
			catch (Exception er)
			{
				LogWriter.WriteLine(ChannelIndex, "SelectProfileById() " + er, LogMode.Error, SourceThread.Player);

				return profile;
			}
		}

		/// <summary>
		/// Looks in the collection for the profile with a given name
		/// </summary>
		/// <param name="profileName"></param>
		/// <returns></returns>
		public ProfileItem SelectProfileByName(string profileName)
        {
            ProfileItem profile = new ProfileItem();

            try
            {
                foreach (ProfileItem i in Items)
                {
                    profile = i;

                    if (profileName == profile.PlaylistName)
                        return profile;
                }

                // When no name matches, a new item is returned carrying the requested name, even
                // though it is not in Items.
                profile = new ProfileItem();
                profile.PlaylistName = profileName;

                return profile;
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(ChannelIndex, "SelectProfileByName() " + er, LogMode.Error, SourceThread.Player);

                return profile;
            }
        }

		/// <summary>
		/// Returns the first item with this Id, or a new empty item, with no logging. Update
		/// replaces Ids, so use the Id read after any Update.
		/// </summary>
		public ProfileItem SelectProfileByGuid(Guid id)
		{
			foreach (ProfileItem i in Items)
			{
				if (i.Id == id)
					return i;
			}

			return new ProfileItem();
		}

        #endregion

        #region Sort methods

        /// <summary>
        /// Sorts the profiles by name or by DateTime
        /// </summary>
        /// <param name="sortBy"></param>
        public void Sort(PlaylistSortType sortBy)
        {
            try
            {
                // An empty list returns early and is left as it is.
                if (Items.Count <= 0)
                {
                    return;
                }

                ProfileItemSorter playlistSorter = new ProfileItemSorter(sortBy);
                // List.Sort is unstable, so items with equal SortNumber or name may swap places
                // between sorts.
                Items.Sort((a, b) => playlistSorter.Compare(a, b));
            }
            catch (Exception er)
            {
                LogWriter.WriteLine(ChannelIndex, "Sort() " + er, LogMode.Error, SourceThread.Player);
            }
        }

        #endregion

        /// <summary>
        /// Loads profiles for a given day into the items collection.
        /// </summary>
        public void Load(int channelIndex, IDataSource database, ProfileType type, DateTime date)
        {
            try
            {
                // Replaces Items with whatever the data source returns, in its order and unsorted.
                // If this call throws, the previous list is kept.
                Items = database.LoadTimeTable(type, date);

                for (int x = 0; x < Items.Count; x++)
                {
                    // Each item's track count and track references are fetched separately, keyed
                    // by its ProfileId as a string.
                    Items[x].TrackCount = database.ProfileCount(Items[x].ProfileId.ToString());
                    Items[x].Tracks = database.ProfileRefs(Items[x].ProfileId.ToString());
                }

            }
            catch (Exception er)
            {
                LogWriter.WriteLine(channelIndex, "Load() " + er, LogMode.Error, SourceThread.Player);
            }
        }

        #endregion
	}

    #region  Profile Association classes

    /// <summary>
    /// IComparer implementation to sort profiles
    /// </summary>
    public class ProfileItemSorter : IComparer
    {
        /// <summary>
        /// Chosen at construction; it can be changed later through the Sort property and affects
        /// later Compare calls.
        /// </summary>
        private PlaylistSortType _sortType;

        public ProfileItemSorter(PlaylistSortType sort)
        {
            _sortType = sort;
        }

        #region IComparer Members

        public int Compare(Object x, Object y)
        {
            // A null on either side compares as equal to anything.
            if (x == null)
                return 0;

            if (y == null)
                return 0;

            ProfileItem _x = (ProfileItem)x;
            ProfileItem _y = (ProfileItem)y;

			switch (_sortType)
			{
				case PlaylistSortType.ProfileItem: // ProfileItem.SortNumber
					// Ascending by SortNumber, which means by start date and time for items built
					// by Add or Update.
					return _x.SortNumber.CompareTo(_y.SortNumber);

				case PlaylistSortType.ProfileName: // Playlist field
                    // An ordinal, case-sensitive comparison.
                    return String.Compare(_x.PlaylistName, _y.PlaylistName, StringComparison.Ordinal); // but we are using the profile "PlaylistName" field!

                default:
                    // Any other sort type treats every pair as equal.
                    return 0;
            }
        }

        #endregion

        public PlaylistSortType Sort
        {
            get { return _sortType; }
            set { _sortType = value; }
        }
    }
    #endregion
}
