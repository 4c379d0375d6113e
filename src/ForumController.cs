/*
 * Serves the forum's pages and the JSON its client script requests: forums with their boards,
 * board creation and soft deletion, keyword search, recent posts, statistics, and per-visitor
 * theme and widget-layout preferences. Actions that touch the database create their own
 * netForumDataContext and commit within the call, so no data state is shared between requests.
 * Widget layout goes to the netF_WidgetPositions table for signed-in users and to a "widgets"
 * cookie for anonymous ones. GetWidgets relies on SaveWidgetPosition to write its default layout.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Linq;
using netForum.Models;
using System.Web.Security;
using System.Web;
using System.Net.Mail;

namespace netForum.Controllers
{
	[HandleError]
	public class ForumController : MvcApplication1.Controllers.ThemeControllerBase
	{
		#region default methods
		public ActionResult Index()
		{
			return View();
		}

		/// <summary>
		/// Loads every board once through the stored procedure, then the active forums, and
		/// attaches boards in memory by ForumId; a forum with no matching boards gets an empty list
		/// rather than null.
		/// </summary>
		public JsonResult Index2()
		{
			var db = new netForumDataContext();
			List<netF_GetBoardsResult> boards = db.netF_GetBoards().ToList();
			var forums = (from forum in db.netF_Forums
							 where forum.Active == true
							 select new ForumResult()
							 {
								 Id = forum.Id,
								 Name = forum.Name
							 }).ToList();

			foreach (ForumResult forum in forums)
			{
				forum.Boards = boards.Where(b => b.ForumId == forum.Id).ToList();
			}

			return Json(forums);
		}

		public ActionResult Details(int id)
		{
			return View();
		}

		[Authorize]
		public JsonResult AddBoard(netF_Board board)
		{
			var db = new netForumDataContext();
			board.Active = true;
			// Places the new board after the current highest sort order, so a maximum of 7 gives
			// 8.
			board.SortOrder = db.netF_Boards.Max(m => m.SortOrder) + 1;
			// The Authorize attribute means a signed-in member exists here, whose provider key is
			// used as a Guid.
			board.CreatedBy = (Guid)Membership.GetUser().ProviderUserKey;
			board.DateCreated = DateTime.Now;

			db.netF_Boards.InsertOnSubmit(board);
			db.SubmitChanges();

			// Only Id, Name and ForumId are copied into a fresh entity for the JSON reply.
			netF_Board newBoard = new netF_Board()
			{
				Id = board.Id,
				Name = board.Name,
				ForumId = board.ForumId
			};

			return Json(newBoard);

		}

		/// <summary>
		/// Soft delete: the row stays and is only marked inactive; callers outside the
		/// Administrator role get no change and no error. Single throws when no board has the id,
		/// and Convert.ToInt32 throws on a non-numeric id.
		/// </summary>
		public void DeleteBoard(string id)
		{
			if (User.IsInRole("Administrator"))
			{
				netForumDataContext db = new netForumDataContext();

				netF_Board board = db.netF_Boards.Single(b => b.Id == Convert.ToInt32(id));
				board.Active = false;
				db.SubmitChanges();
			}

		}

		//
		// GET: /Forum/Create

		public ActionResult Create()
		{
			return View();
		}

		//
		// POST: /Forum/Create

		[AcceptVerbs(HttpVerbs.Post)]
		public ActionResult Create(FormCollection collection)
		{
			try
			{
				return RedirectToAction("Index");
			}
			catch
			{
				return View();
			}
		}

		//
		// GET: /Forum/Edit/5

		public ActionResult Edit(int id)
		{
			return View();
		}

		//
		// POST: /Forum/Edit/5

		[AcceptVerbs(HttpVerbs.Post)]
		public ActionResult Edit(int id, FormCollection collection)
		{
			try
			{
				return RedirectToAction("Index");
			}
			catch
			{
				return View();
			}
		}

		#endregion

		[AcceptVerbs(HttpVerbs.Get)]
		public JsonResult Search(string keyword)
		{
			var db = new netForumDataContext();

			// Distinct collapses several matching posts in one topic into a single subject and id
			// entry.
			var posts = db.netF_Posts.Where(post => post.Message.Contains(keyword)).Select(post => new { Subject = post.netF_Topic.Subject, Id = post.netF_Topic.Id }).Distinct();

			System.Threading.Thread.Sleep(500);

			return Json(posts);

		}

		#region user preferences

		[AcceptVerbs(HttpVerbs.Get)]
		public JsonResult GetTheme()
		{
			// A first-time visitor gets a "theme" cookie set to "Start", which is also the value
			// returned.
			HttpCookie cookie = Request.Cookies["theme"];

			if (cookie == null)
			{
				cookie = new HttpCookie("theme");
				cookie["themeName"] = "Start";
				Response.Cookies.Add(cookie);
				return Json(cookie["themeName"]);
			}
			else
			{
				return Json(cookie["themeName"]);

			}

		}

		[AcceptVerbs(HttpVerbs.Get)]
		public void SaveTheme(string themeName)
		{
			HttpCookie cookie = Request.Cookies["theme"];

			if (cookie == null)
				cookie = new HttpCookie("theme");

			// Adding the cookie to the response is what sends the changed value back to the
			// browser.
			cookie["themeName"] = themeName;

			Response.Cookies.Add(cookie);
		}

		[AcceptVerbs(HttpVerbs.Get)]
		public void SaveWidgetPosition(string widgetId, string widgetPosition, int widgetPositionIndex)
		{
			if (User.Identity.IsAuthenticated)
			{
				Guid userId = (Guid)Membership.GetUser(User.Identity.Name).ProviderUserKey;
				netForumDataContext db = new netForumDataContext();
				// An existing row for this user and widget is updated; otherwise a new one is
				// inserted.
				netF_WidgetPosition widget = db.netF_WidgetPositions.SingleOrDefault(w => w.UserId == (Guid)Membership.GetUser(User.Identity.Name).ProviderUserKey && w.WidgetId == widgetId);

				if (widget == null)
				{
					widget = new netF_WidgetPosition()
					{
						UserId = userId,
						WidgetId = widgetId,
						WidgetPosition = widgetPosition,
						WidgetPositionIndex = widgetPositionIndex
					};
					db.netF_WidgetPositions.InsertOnSubmit(widget);

				}
				else
				{
					widget.WidgetPosition = widgetPosition;
					widget.WidgetPositionIndex = widgetPositionIndex;
				}
				db.SubmitChanges();
			}
			else
			{
				// A cookie already placed in this response is preferred, so several calls in one
				// request, as from GetWidgets, add to each other instead of each restarting from
				// the request cookie. AllKeys is checked first because indexing Response.Cookies
				// creates the cookie when absent. Only the position is stored in the cookie; the
				// index is not.
				HttpCookie cookie = Response.Cookies.AllKeys.Contains("widgets") ? Response.Cookies["widgets"] : Request.Cookies["widgets"];

				if (cookie == null)
					cookie = new HttpCookie("widgets");

				if (cookie.Values.AllKeys.Contains(widgetId))
				{
					cookie[widgetId] = widgetPosition;
				}
				else
				{
					cookie.Values.Add(widgetId, widgetPosition);
				}
				Response.Cookies.Add(cookie);
			}
		}

		[AcceptVerbs(HttpVerbs.Post)]
		public void SaveWidgetPositions(WidgetResult widgets)
		{
			// The three strings are parallel comma-separated lists matched by index: "a,b",
			// "gridRight,gridLeft" and "0,1" give widget a at gridRight 0 and b at gridLeft 1. A
			// shorter positions or indexes list makes the loop throw.
			string[] widgetIds = widgets.WidgetIds.Split(','),
						widgetPositions = widgets.WidgetPositions.Split(','),
						widgetPositionIndexes = widgets.WidgetPositionIndexes.Split(',');
			List<netF_WidgetPosition> widgetList = new List<netF_WidgetPosition>();

			for (int i = 0; i < widgetIds.Length; i++)
			{
				netF_WidgetPosition widget = new netF_WidgetPosition();
				widget.WidgetId = widgetIds[i];
				widget.WidgetPosition = widgetPositions[i];
				widget.WidgetPositionIndex = Convert.ToInt32(widgetPositionIndexes[i]);
				widgetList.Add(widget);
			}

			// The parsed list is stored only for signed-in users; for anonymous callers nothing is
			// saved.
			if (User.Identity.IsAuthenticated)
			{
				Guid userId = (Guid)Membership.GetUser(User.Identity.Name).ProviderUserKey;
				netForumDataContext db = new netForumDataContext();

				foreach (netF_WidgetPosition newWidget in widgetList)
				{
					netF_WidgetPosition widget = db.netF_WidgetPositions.SingleOrDefault(w => w.UserId == userId && w.WidgetId == newWidget.WidgetId);
				
					if (widget == null)
					{
						newWidget.UserId = userId;
						db.netF_WidgetPositions.InsertOnSubmit(newWidget);
					}
					else
					{
						widget.WidgetId = newWidget.WidgetId;
						widget.WidgetPosition = newWidget.WidgetPosition;
						widget.WidgetPositionIndex = newWidget.WidgetPositionIndex;
					}

				}
				db.SubmitChanges();
			}
		}


		[AcceptVerbs(HttpVerbs.Get)]
		public void RemoveWidget(string widgetId)
		{
			if (User.Identity.IsAuthenticated)
			{
				netForumDataContext db = new netForumDataContext();
				// Deletes the user's row for this widget when present; for anonymous visitors the
				// key is dropped from the request cookie, which is then sent back.
				netF_WidgetPosition widget = db.netF_WidgetPositions.SingleOrDefault(w => w.UserId == (Guid)Membership.GetUser(User.Identity.Name).ProviderUserKey && w.WidgetId == widgetId);

				if (widget != null)
					db.netF_WidgetPositions.DeleteOnSubmit(widget);

				db.SubmitChanges();
			}
			else
			{
				HttpCookie cookie = Request.Cookies["widgets"];

				if (cookie != null)
				{
					cookie.Values.Remove(widgetId);
					Response.Cookies.Add(cookie);
				}
			}
		}

		public JsonResult GetWidgets()
		{

			if (User.Identity.IsAuthenticated)
			{
				netForumDataContext db = new netForumDataContext();

				// Sorting by column then index returns widgets grouped by column and in order
				// within it.
				var widgets = (from widget in db.netF_WidgetPositions
								  where widget.UserId == (Guid)Membership.GetUser(User.Identity.Name).ProviderUserKey
								  orderby widget.WidgetPosition , widget.WidgetPositionIndex
								  select new
								  {
									  widget.WidgetId,
									  widget.WidgetPosition
								  });

				return Json(widgets);
			}
			else
			{
				HttpCookie cookie = Request.Cookies["widgets"];

				if (cookie != null)
				{
					Dictionary<string, string> widgets = new Dictionary<string, string>();
					foreach (string widgetId in cookie.Values.AllKeys)
					{
						widgets.Add(widgetId, cookie[widgetId]);
					}

					var keylist = widgets.Select(w => new { WidgetId = w.Key, WidgetPosition = w.Value });

					return Json(keylist);
				}
				else
				{
					//default dashboard
					string[] widgetIds = { "stats", "membersonline", "recentthreads", "search","jqueryThemeChanger" };
					// With no cookie, all five default widgets go to gridRight and are saved with
					// indexes 0 to 4 so later requests find them in the cookie.
					var keylist = widgetIds.Select(w => new { WidgetId = w, WidgetPosition = "gridRight" });

					int widgetIndex = 0;
					
					foreach (var item in keylist)
					{
						SaveWidgetPosition(item.WidgetId, item.WidgetPosition, widgetIndex);
						widgetIndex ++;
					}

					return Json(keylist);
				}
			}
		}

		#endregion

		[AcceptVerbs(HttpVerbs.Get)]
		public JsonResult RecentTopics()
		{
			var db = new netForumDataContext();

			// Returns the stored procedure's rows directly as JSON.
			return Json(db.NetF_GetLast5Posts());

		}

		[AcceptVerbs(HttpVerbs.Get)]
		public JsonResult ForumStats()
		{
			var db = new netForumDataContext();

			return Json(db.netF_GetForumStats());

		}
	}

	/// <summary>
	/// Shape returned by Index2: a forum with its active boards nested.
	/// </summary>
	public class ForumResult
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public List<netF_GetBoardsResult> Boards { get; set; }
	}

	/// <summary>
	/// Form-bound input for SaveWidgetPositions; each property is a comma-separated list aligned by
	/// position with the others.
	/// </summary>
	public class WidgetResult
	{
		public string WidgetIds { get; set; }

		public string WidgetPositions { get; set; }

		public string WidgetPositionIndexes { get; set; }
	}
}
