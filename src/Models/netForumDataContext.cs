/*
 * Maps the forum's SQLite tables to LINQ to SQL entity classes and runs raw SQL for board inserts
 * and read-only listings. Forums, boards, posts and widget positions are exposed as tables. Topics
 * are reached only through a post's association or inside the SQL text. The custom queries return
 * plain result classes that are filled by matching column names to property names, so SQL aliases
 * and property names must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using Mono.Data.Sqlite;

namespace netForum.Models
{
	// The forum's database on SQLite; its stored procedures are the queries below.
	public partial class netForumDataContext : DataContext
	{
		/// <summary>
		/// If the named connection string is absent, the indexer yields null and reading
		/// ConnectionString throws before any query runs.
		/// </summary>
		public netForumDataContext() :
			base(new SqliteConnection(ConfigurationManager.ConnectionStrings["netForumConnectionString"].ConnectionString))
		{
		}

		public Table<netF_Forum> netF_Forums { get { return GetTable<netF_Forum>(); } }
		public Table<netF_Board> netF_Boards { get { return GetTable<netF_Board>(); } }
		public Table<netF_Post> netF_Posts { get { return GetTable<netF_Post>(); } }
		public Table<netF_WidgetPosition> netF_WidgetPositions { get { return GetTable<netF_WidgetPosition>(); } }

		void InsertnetF_Board(netF_Board instance)
		{
			// LINQ to SQL calls this by name during SubmitChanges instead of generating its own
			// insert. The placeholders become command parameters. last_insert_rowid() returns the
			// row just added on this connection, which is copied back into the database-generated
			// Id.
			instance.Id = ExecuteQuery<int>("INSERT INTO netF_Boards (ForumId, Name, Active, SortOrder, CreatedBy, DateCreated) VALUES ({0}, {1}, {2}, {3}, {4}, {5}); SELECT last_insert_rowid()",
				instance.ForumId, instance.Name, instance.Active, instance.SortOrder, instance.CreatedBy, instance.DateCreated).Single();
		}

		public IEnumerable<netF_GetBoardsResult> netF_GetBoards()
		{
			// Only active boards are listed, in ascending SortOrder.
			return ExecuteQuery<netF_GetBoardsResult>("SELECT Id, ForumId, Name FROM netF_Boards WHERE Active = 1 ORDER BY SortOrder");
		}

		public IEnumerable<NetF_GetLast5PostsResult> NetF_GetLast5Posts()
		{
			// Returns topic Ids and subjects with the post dates, not post Ids, so a topic with
			// several recent posts appears more than once.
			return ExecuteQuery<NetF_GetLast5PostsResult>("SELECT t.Id, t.Subject, p.DateCreated FROM netF_Posts p JOIN netF_Topics t ON t.Id = p.TopicId ORDER BY p.DateCreated DESC LIMIT 5");
		}

		public IEnumerable<netF_GetForumStatsResult> netF_GetForumStats()
		{
			// Always yields one row. Only active boards are counted, while every topic and post is
			// counted.
			return ExecuteQuery<netF_GetForumStatsResult>("SELECT (SELECT COUNT(*) FROM netF_Boards WHERE Active = 1) AS Boards, (SELECT COUNT(*) FROM netF_Topics) AS Topics, (SELECT COUNT(*) FROM netF_Posts) AS Posts");
		}
	}

	[Table(Name = "netF_Forums")]
	public class netF_Forum
	{
		[Column(IsPrimaryKey = true)] public int Id { get; set; }
		[Column] public string Name { get; set; }
		[Column] public bool Active { get; set; }
	}

	[Table(Name = "netF_Boards")]
	public class netF_Board
	{
		[Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Id { get; set; }
		[Column] public int ForumId { get; set; }
		[Column] public string Name { get; set; }
		[Column] public bool Active { get; set; }
		[Column] public int SortOrder { get; set; }
		[Column] public Guid CreatedBy { get; set; }
		[Column] public DateTime DateCreated { get; set; }
	}

	[Table(Name = "netF_Topics")]
	public class netF_Topic
	{
		[Column(IsPrimaryKey = true)] public int Id { get; set; }
		[Column] public string Subject { get; set; }
	}

	[Table(Name = "netF_Posts")]
	public class netF_Post
	{
		[Column(IsPrimaryKey = true)] public int Id { get; set; }
		[Column] public int TopicId { get; set; }
		[Column] public string Message { get; set; }
		/// <summary>
		/// Loads the topic whose Id equals this post's TopicId.
		/// </summary>
		[Association(ThisKey = "TopicId", OtherKey = "Id")] public netF_Topic netF_Topic { get; set; }
	}

	[Table(Name = "netF_WidgetPositions")]
	public class netF_WidgetPosition
	{
		/// <summary>
		/// UserId and WidgetId together form the key, giving one row per user and widget.
		/// </summary>
		[Column(IsPrimaryKey = true)] public Guid UserId { get; set; }
		[Column(IsPrimaryKey = true)] public string WidgetId { get; set; }
		[Column] public string WidgetPosition { get; set; }
		[Column] public int WidgetPositionIndex { get; set; }
	}

	public class netF_GetBoardsResult
	{
		public int Id { get; set; }
		public int ForumId { get; set; }
		public string Name { get; set; }
	}

	public class NetF_GetLast5PostsResult
	{
		public int Id { get; set; }
		public string Subject { get; set; }
		public DateTime DateCreated { get; set; }
	}

	public class netF_GetForumStatsResult
	{
		public int Boards { get; set; }
		public int Topics { get; set; }
		public int Posts { get; set; }
	}
}
