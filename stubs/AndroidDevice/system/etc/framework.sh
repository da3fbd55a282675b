# Stand-in for an Android device: what its framework commands (getprop, settings, pm, am, dumpsys, input...)
# share. Their state lives in files of the device root: runtime properties in /dev/__properties__/properties
# over /system/build.prop, the log buffer in /dev/log/main, settings in the settings provider's database,
# packages in /data/system/packages.list, screen, power and battery in /data/system/*.
umask 022
export TMPDIR=${TMPDIR:-/data/local/tmp}
PROPS=/dev/__properties__/properties
LOG=/dev/log/main
SYS=/data/system
AWK="busybox awk"
SQLITE=/system/xbin/sqlite3
SETTINGS_DB=/data/data/com.android.providers.settings/databases/settings.db
LIBEXEC=/system/libexec

# system "$0" "$@": runs the command as root, as Android's system services do; CALLER keeps the caller's uid.
system() {
	[ "$(id -u)" = 0 ] && { CALLER=${CALLER:-0}; return; }
	CALLER=$(id -u)
	export CALLER
	exec busybox su root -c 'exec "$0" "$@"' -- "$@"
}

# prop KEY: a property's value (runtime properties over the build properties).
prop() {
	$AWK -v k="$1" 'index($0, k "=") == 1 { v = substr($0, length(k) + 2); f = 1 } END { if (f) print v }' /system/build.prop $PROPS 2>/dev/null
}

# prop_set KEY VALUE: sets a runtime property.
prop_set() {
	$AWK -v k="$1" -v v="$2" 'index($0, k "=") != 1 { print } END { print k "=" v }' $PROPS > $PROPS.$$ && mv -f $PROPS.$$ $PROPS
}

# state FILE KEY [DEFAULT] / state_set FILE KEY VALUE: key=value state files under /data/system.
state() {
	v=$($AWK -F= -v k="$2" '$1 == k { v = substr($0, length(k) + 2); f = 1 } END { if (f) print v }' $SYS/$1 2>/dev/null)
	print -r -- "${v:-$3}"
}
state_set() {
	$AWK -F= -v k="$2" -v v="$3" '$1 != k { print } END { print k "=" v }' $SYS/$1 2>/dev/null > $SYS/$1.$$; mv -f $SYS/$1.$$ $SYS/$1
}

# alog PRIORITY TAG MESSAGE: appends an entry to the log buffer that logcat reads.
alog() {
	print -r -- "$(date '+%m-%d %H:%M:%S.%N' | cut -c1-18)	$$	$$	$1	$2	$3" >> $LOG
}

# sql DB STATEMENT [VALUE...]: runs SQL on a database, the values bound as text to its parameters ?1, ?2...
sql() {
	db=$1 s=$2 i=0
	shift 2
	set -A p
	for v; do v="'${v//\'/\'\'}'"; v=${v//\\/\\\\}; p+=(-cmd ".parameter set ?$((++i)) \"${v//\"/\\\"}\""); done
	$SQLITE -batch "${p[@]}" "$db" "$s"
}

# axml: reads Android's binary XML (e.g. AndroidManifest.xml of an APK) from stdin; prints its start elements.
axml() {
	od -An -v -tu1 | $AWK -f /system/etc/axml.awk
}

# klog MESSAGE: appends a line to the kernel log that dmesg prints (seconds since the machine's boot).
klog() {
	print -r -- "[$($AWK -v s=$(($(date +%s) - $(date -d "$(uptime -s)" +%s))) 'BEGIN { printf "%12.6f", s }')] $1" >> /proc/kmsg
}

# running SERVICE: whether an init service runs; the Java services need zygote (system_server).
running() {
	[ "$(prop init.svc.$1)" = running ]
}

# settings_db: the settings provider's database, made with its defaults when it is not there (first boot).
settings_db() {
	[ -f $SETTINGS_DB ] && return
	mkdir -p ${SETTINGS_DB%/*}
	sql $SETTINGS_DB "$(for t in global secure system; do
		print "CREATE TABLE $t (_id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT UNIQUE ON CONFLICT REPLACE, value TEXT);"
	done)
	INSERT INTO global (name, value) VALUES ('adb_enabled', '1'), ('airplane_mode_on', '0'), ('default_install_location', '0'),
		('development_settings_enabled', '1'), ('device_name', ?1), ('stay_on_while_plugged_in', '0');
	INSERT INTO secure (name, value) VALUES ('android_id', ?2), ('location_mode', '3'),
		('default_input_method', 'com.android.inputmethod.latin/.LatinIME');
	INSERT INTO system (name, value) VALUES ('screen_brightness', '102'), ('screen_brightness_mode', '0'), ('user_rotation', '0'),
		('accelerometer_rotation', '1'), ('screen_off_timeout', '60000'), ('font_scale', '1.0');" "$(prop ro.product.model)" "$(prop ro.serialno)"
}
