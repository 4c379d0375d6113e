#!/bin/bash
# Builds and starts the forum on a new database, calls each job over HTTP as its users do, and stops it.
cd "$(dirname "$0")/.."
rm -f App_Data/netForum.db obj/jar
trap './start.sh stop' EXIT
./start.sh > /dev/null || exit 1
db() { sqlite3 App_Data/netForum.db "$1"; }
db "INSERT INTO netF_Forums VALUES (2, 'Closed', 0), (3, 'Talk', 1); INSERT INTO netF_Topics VALUES (1, 'Hello'), (2, 'Cats');
INSERT INTO netF_Posts VALUES (1, 1, 'hello world', '2026-01-01'), (2, 1, 'world again', '2026-01-02'), (3, 2, 'cats', '2026-01-03');
INSERT INTO Users (pId, Username, Password) VALUES ('11111111-1111-1111-1111-111111111111', 'ann', 'pw1'), ('22222222-2222-2222-2222-222222222222', 'bob', 'pw2');
INSERT INTO UsersInRoles (Username, Rolename) VALUES ('ann', 'Administrator')"
B=http://127.0.0.1:8080/Forum
for i in $(seq 90); do curl -sf $B/Index2 > /dev/null && break; sleep 1; done
passed=0 failed=0
# check NAME PATTERN OUTPUT: passes when OUTPUT matches the glob PATTERN, in which [ is plain
check() { if [[ "$3" == ${2//[/\\[} ]]; then passed=$((passed+1)); else failed=$((failed+1)); echo "FAIL: $1: ${3:0:300}"; fi; }
get() { curl -s -c obj/jar -b obj/jar "$@"; }
w() { echo -n "{\"WidgetId\":\"$1\",\"WidgetPosition\":\"$2\"}"; }
posted='*<form*302 http://127.0.0.1:8080/'
forum1='[{"Id":1,"Name":"General","Boards":[{"Id":1,"ForumId":1,"Name":"Welcome"}]},{"Id":3,"Name":"Talk","Boards":['
boards="$forum1]}][{\"Boards\":1,\"Topics\":2,\"Posts\":3}]"
defaults="[$(w stats gridRight),$(w membersonline gridRight),$(w recentthreads gridRight),$(w search gridRight),$(w jqueryThemeChanger gridRight)]"

check Index "*Forum Index*" "$(curl -s http://127.0.0.1:8080/)"
check Details "*Forum Details*" "$(curl -s $B/Details/3)"
check Create "$posted" "$(curl -s $B/Create; curl -s -d Name=x -w '%{http_code} %{redirect_url}' $B/Create)"
check Edit "$posted" "$(curl -s $B/Edit/3; curl -s -d Name=x -w '%{http_code} %{redirect_url}' $B/Edit/3)"
check "Index2 and ForumStats: active forums and boards" "$boards" "$(curl -s $B/Index2; curl -s $B/ForumStats)"
check Search '[{"Subject":"Hello","Id":1}] []' "$(curl -s "$B/Search?keyword=world") $(curl -s "$B/Search?keyword=dogs")"
check RecentTopics '[{"Id":2,"Subject":"Cats",*},{"Id":1,*},{"Id":1,*}]' "$(curl -s $B/RecentTopics)"
check AddBoard "401 {\"Id\":2,\"ForumId\":3,\"Name\":\"News\",*2|22222222-2222-2222-2222-222222222222?$forum1{\"Id\":2,\"ForumId\":3,\"Name\":\"News\"}]}]*\"Boards\":2*" \
	"$(curl -s -o /dev/null -w '%{http_code} ' -d 'Name=Spam&ForumId=3' $B/AddBoard; curl -s -u bob:pw2 -d 'Name=News&ForumId=3' $B/AddBoard; db 'SELECT SortOrder, CreatedBy FROM netF_Boards WHERE Id = 2'; curl -s $B/Index2 $B/ForumStats)"
check "DeleteBoard by a non-administrator" '*"Name":"News"*' "$(curl -s -u bob:pw2 $B/DeleteBoard/2; curl -s $B/Index2)"
check DeleteBoard "$boards" "$(curl -s -u ann:pw1 $B/DeleteBoard/2; curl -s $B/Index2 $B/ForumStats)"

check "GetTheme without a cookie" '*theme=themeName=Start*"Start"' "$(get -i $B/GetTheme)"
check "SaveTheme, GetTheme with a cookie" '"Dark"' "$(get "$B/SaveTheme?themeName=Dark"; get $B/GetTheme)"
check "GetWidgets of a visitor, twice" "$defaults$defaults" "$(get $B/GetWidgets; get $B/GetWidgets)"
check "SaveWidgetPosition of a visitor" "[$(w stats gridLeft),*" "$(get "$B/SaveWidgetPosition?widgetId=stats&widgetPosition=gridLeft&widgetPositionIndex=0"; get $B/GetWidgets)"
check "RemoveWidget of a visitor" "*$(w recentthreads gridRight),$(w jqueryThemeChanger gridRight)]" "$(get "$B/RemoveWidget?widgetId=search"; get $B/GetWidgets)"

check "wrong credentials" "$defaults" "$(curl -s -u ann:wrong $B/GetWidgets)"
curl -s -u bob:pw2 "$B/SaveWidgetPosition?widgetId=search&widgetPosition=gridTop&widgetPositionIndex=0"
check "SaveWidgetPosition of a user" "[$(w stats gridLeft)]" "$(curl -s -u ann:pw1 "$B/SaveWidgetPosition?widgetId=stats&widgetPosition=gridLeft&widgetPositionIndex=0" $B/GetWidgets)"
check "SaveWidgetPositions updates and inserts" "[$(w search gridLeft),$(w stats gridMid)]" \
	"$(curl -s -u ann:pw1 -d 'WidgetIds=stats,search&WidgetPositions=gridMid,gridLeft&WidgetPositionIndexes=3,1' $B/SaveWidgetPositions; curl -s -u ann:pw1 $B/GetWidgets)"
check "RemoveWidget, GetWidgets of users apart" "[$(w search gridLeft)][$(w search gridTop)]" \
	"$(curl -s -u ann:pw1 "$B/RemoveWidget?widgetId=stats" $B/GetWidgets; curl -s -u bob:pw2 $B/GetWidgets)"

echo "$passed passed, $failed failed"
[ $failed = 0 ]
