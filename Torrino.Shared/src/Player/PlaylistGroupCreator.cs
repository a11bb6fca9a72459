/*
 * Arranges profile items for display in three ways: as sections split into fixed-width rows, as
 * flat named groups, or as one merged list. Each builder takes timetable, event and user lists and
 * skips lists that are null or empty. The section and group builders also append a create-playlist
 * marker to the end of the user list when it is missing there. CreateSectionGroup splits each list
 * into rows through CreateProfileGroupTableData. The three builders that take these lists catch
 * any exception, log it to the UI log and return null.
 */
using System;
using System.Collections.Generic;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player
{
  public static class PlaylistGroupCreator
  {

        /// <summary>
        /// Cuts trackList into groups of columns items, in order, with the last group holding the
        /// rest; e.g. seven items with 3 columns give groups of 3, 3 and 1. With columns at 0 or
        /// below, every item goes into one group. An empty trackList gives an empty result, and a
        /// null one throws.
        /// </summary>
        public static List<ProfileItemGroup> CreateProfileGroupTableData(List<ProfileItem> trackList, int columns)
        {
            var wholeList = new List<ProfileItemGroup>();
            var nowList = new ProfileItemGroup();
            var j = 0;

            foreach (var track in trackList)
            {
                nowList.Items.Add(track);

                j += 1;

                if (columns == 0) continue;

                if (j != columns) continue;

                j = 0;

                wholeList.Add(nowList);

                nowList = new ProfileItemGroup();
            }

            // Adds the last, partly filled group; when the count divides evenly, the fresh empty
            // group is dropped here.
            if (nowList.Items.Count >= 1)
                wholeList.Add(nowList);

            return wholeList;
        }

        /// <summary>
        /// Builds up to three sections: TimeTable with mode Daily, and System Playlists and User
        /// Playlists with mode Event. Each section is split into rows of groupLength.
        /// </summary>
        public static List<ProfileItemSection> CreateSectionGroup(List<ProfileItem> timeTable, List<ProfileItem> events, List<ProfileItem> user, int groupLength, bool allowCreatePlaylists)
		{
			try
			{
				var list = new List<ProfileItemSection>();

				if (timeTable != null)
					if (timeTable.Count >= 1)
					{
						ProfileItemSection section = new ProfileItemSection() { Name = "TimeTable", PlaylistMode = PlaylistType.Daily, Items = CreateProfileGroupTableData(timeTable, groupLength) };

						list.Add(section);
					}

				if (events != null)
					if (events.Count >= 1)
					{
						ProfileItemSection section = new ProfileItemSection() { Name = "System Playlists", PlaylistMode = PlaylistType.Event, Items = CreateProfileGroupTableData(events, groupLength) };

						list.Add(section);
					}

				// The marker is a ProfileItem whose PlaylistName is the text 'Create Playlist'; a
				// user list that already ends with it does not get a second one.
				var createNewPlaylist = new ProfileItem() { PlaylistName = "Create Playlist" };

				var section2 = new ProfileItemSection() { Name = "User Playlists", PlaylistMode = PlaylistType.Event };

                if (allowCreatePlaylists)
                {
					if (user != null)
					{
						if (user.Count == 0)
						{
							// This adds to the caller's list, so the marker stays in it after the
							// call.
							user.Add(createNewPlaylist);
						}
						else if (user[user.Count - 1].PlaylistName != "Create Playlist")
						{
							user.Add(createNewPlaylist);
						}
					}
					else
					{
						// With no user list, a new one holding only the marker is made, so the
						// User Playlists section still appears.
						user = new List<ProfileItem>() { createNewPlaylist };
					}
				}

				// When creation is not allowed, a null user list leaves out the User section,
				// while an empty one still gives a section with no rows.
				if (user != null)
				{
					section2.Items = CreateProfileGroupTableData(user, groupLength);
					list.Add(section2);
				}

				return list;
			}
			catch (Exception ex)
			{
				LogWriter.WriteLine("CreateSectionGroup: " + ex.Message, LogMode.Error, SourceThread.Ui);

				return null;
			}
		}

		/// <summary>
		/// Works like CreateSectionGroup but keeps each list whole as one group's Items. It uses
		/// createNewPlaylistGuid as the marker's PlaylistName and names the groups TimeTable,
		/// Events and User.
		/// </summary>
		public static List<PlaylistGroupItem> CreateGroup(List<ProfileItem> timeTable, List<ProfileItem> events, List<ProfileItem> user, string createNewPlaylistGuid)
        {
            try
            {
                var list = new List<PlaylistGroupItem>();

                if (timeTable != null)
                    if (timeTable.Count >= 1)
                    {
                        PlaylistGroupItem group = new PlaylistGroupItem() { Name = "TimeTable", PlaylistMode = PlaylistType.Daily, Items = timeTable };

                        list.Add(group);
                    }

                if (events != null)
                    if (events.Count >= 1)
                    {
                        PlaylistGroupItem group = new PlaylistGroupItem() { Name = "Events", PlaylistMode = PlaylistType.Event, Items = events };

                        list.Add(group);
                    }

                var createNewPlaylist = new ProfileItem() { PlaylistName = createNewPlaylistGuid };

                var userGroup = new PlaylistGroupItem() { Name = "User", PlaylistMode = PlaylistType.Event };

                // A null or empty createNewPlaylistGuid means no marker is added; otherwise the
                // marker is appended to the caller's own user list.
                if (user != null)
                {
                    userGroup.Items = user;

                    if (user.Count == 0)
                    {
                        if (!string.IsNullOrEmpty(createNewPlaylistGuid))
                        {
                            user.Add(createNewPlaylist);
                        }
                    }
                    else if (user[user.Count - 1].PlaylistName != createNewPlaylistGuid)
                    {
                        if (!string.IsNullOrEmpty(createNewPlaylistGuid))
                        {
                            user.Add(createNewPlaylist);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(createNewPlaylistGuid))
                    {
                        // The new list holding only the create entry becomes the user group's items.
                        user = new List<ProfileItem>() { createNewPlaylist };
                        userGroup.Items = user;
                    }
                }

                // The User group is added only when it holds at least one entry, so an empty user
                // list with an empty guid adds no User group.
                if (userGroup.Items.Count >= 1)
                    list.Add(userGroup);

                return list;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error: " + ex.Message, LogMode.Error, SourceThread.Ui);

                return null;
            }
        }

        /// <summary>
        /// Concatenates the timetable, event and user items into a new list in that order; null
        /// lists are skipped and no marker is added.
        /// </summary>
        public static List<ProfileItem> MergeProfileItems(List<ProfileItem> timeTable, List<ProfileItem> events, List<ProfileItem> user, string createNewPlaylistGuid)
        {
            try
            {
                var list = new List<ProfileItem>();

                if (timeTable != null)
                    if (timeTable.Count >= 1)
                    {
                        foreach (var item in timeTable)
                        {
                            list.Add(item);
                        }
                    }

                if (events != null)
                    if (events.Count >= 1)
                    {
                        foreach (var item in events)
                        {
                            list.Add(item);
                        }
                    }

                if (user != null)
                {
                    // An empty user list returns early, with the same result the loop would give.
                    if (user.Count < 1) return list;

                    foreach (var item in user)
                    {
                        list.Add(item);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error: " + ex.Message, LogMode.Error, SourceThread.Ui);

                return null;
            }
        }

  }
}
