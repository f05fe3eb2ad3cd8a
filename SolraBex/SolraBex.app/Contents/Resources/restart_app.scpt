-- Run by launchd (restart_app.plist) with the app's bundle path and id: waits while the app runs,
-- then opens it again as a restart. A normal quit unloads the launchd job, which ends this script.
on run argv
	set appPath to item 1 of argv
	set appId to item 2 of argv
	repeat while application id appId is running
		delay 5
	end repeat
	do shell script "/usr/bin/open -a " & quoted form of appPath & " --args --source-restart"
end run
