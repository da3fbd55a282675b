# Stand-in for an Android device: its boot. standin-setup.sh runs it as root in the device root with the
# device's banner as $1. It makes what the framework keeps where it is not there yet: build and runtime
# properties, the mount table and kernel log, the framebuffer, screen/power/battery state, the log buffer,
# the system packages' APKs and the providers' databases.
. /system/etc/framework.sh
mkdir -p /dev/__properties__ /dev/log /dev/graphics /dev/block /proc /sys/class/graphics/fb0 $SYS /data/app /data/data \
	/data/dalvik-cache/x86_64 /data/user_de/0/com.android.shell/files/bugreports /cache/recovery
chmod 771 /data/app /data/data /data/dalvik-cache $SYS
banner() { print -r -- "${BANNER#*::}" | busybox tr ';' '\n' | sed -n "s/^$1=//p"; }
BANNER=$1
name=$(banner ro.product.name) model=$(banner ro.product.model) device=$(banner ro.product.device)
serial=$(print -r -- "$name $device" | md5sum | cut -c1-12 | busybox tr a-f A-F)

[ -f /system/build.prop ] || cat > /system/build.prop <<EOT
# begin build properties
ro.build.id=STANDIN.200101.001
ro.build.display.id=$name-userdebug 10 STANDIN.200101.001 eng.standin test-keys
ro.build.version.incremental=eng.standin
ro.build.version.sdk=29
ro.build.version.release=10
ro.build.version.codename=REL
ro.build.date=$(date)
ro.build.date.utc=$(date +%s)
ro.build.type=userdebug
ro.build.user=standin
ro.build.host=$(hostname)
ro.build.tags=test-keys
ro.build.flavor=$name-userdebug
ro.build.product=$device
ro.build.characteristics=default
ro.build.description=$name-userdebug 10 STANDIN.200101.001 eng.standin test-keys
ro.build.fingerprint=standin/$name/$device:10/STANDIN.200101.001/eng.standin:userdebug/test-keys
ro.product.name=$name
ro.product.model=$model
ro.product.device=$device
ro.product.board=$device
ro.product.brand=standin
ro.product.manufacturer=standin
ro.product.cpu.abi=x86_64
ro.product.cpu.abilist=x86_64
ro.hardware=$device
ro.debuggable=1
ro.sf.lcd_density=240
# end build properties
EOT

if [ ! -f $PROPS ]; then
	printf '%s\n' ro.serialno=$serial ro.boot.serialno=$serial ro.boot.hardware=$device ro.boot.mode=normal ro.bootmode=normal \
		persist.sys.timezone=UTC sys.usb.config=adb net.hostname=$name > $PROPS
	pid=1
	while read svc user path; do
		prop_set init.svc.$svc running
		prop_set init.svc_debug_pid.$svc $pid
		pid=$((pid + 40 + RANDOM % 200))
	done < /system/etc/init.services
	prop_set sys.boot_completed 1
	prop_set dev.bootcomplete 1
fi

[ -f /proc/mounts ] || cat > /proc/mounts <<EOT
rootfs / rootfs ro,seclabel 0 0
tmpfs /dev tmpfs rw,seclabel,nosuid,relatime,mode=755 0 0
proc /proc proc rw,relatime 0 0
sysfs /sys sysfs rw,seclabel,relatime 0 0
/dev/block/dm-0 /system ext4 ro,seclabel,relatime 0 0
/dev/block/by-name/userdata /data ext4 rw,seclabel,nosuid,nodev,noatime,noauto_da_alloc 0 0
/dev/block/by-name/cache /cache ext4 rw,seclabel,nosuid,nodev,noatime 0 0
/dev/fuse /storage/emulated fuse rw,nosuid,nodev,noexec,noatime,user_id=1023,group_id=1023,default_permissions,allow_other 0 0
EOT
if [ ! -f /proc/kmsg ]; then
	klog "Linux version $(uname -r) (standin@$(hostname)) #1 SMP PREEMPT"
	klog "Command line: androidboot.hardware=$device androidboot.serialno=$serial androidboot.mode=normal"
	klog "EXT4-fs (dm-0): mounted filesystem with ordered data mode. Opts: (null)"
	klog "EXT4-fs (userdata): mounted filesystem with ordered data mode. Opts: noauto_da_alloc"
	klog "init: Service 'adbd' (pid $(prop init.svc_debug_pid.adbd)) started"
	chmod 644 /proc/kmsg
fi

# The framebuffer: 32 bpp RGBA, its size in /data/system/fb.size; at boot bands of colour, as a boot screen.
if [ ! -f /dev/graphics/fb0 ]; then
	print 480x800 > $SYS/fb.size
	$AWK 'BEGIN { w = 480; h = 800; for (y = 0; y < h; y++) { c = int(y / 100); r = c % 2 * 255; g = int(c / 2) % 2 * 255; b = int(c / 4) % 2 * 255
		for (x = 0; x < w; x++) printf "%c%c%c%c", r, g, b, 255 } }' > /dev/graphics/fb0
	print U:480x800p-60 > /sys/class/graphics/fb0/modes
	print 32 > /sys/class/graphics/fb0/bits_per_pixel
	print 1920 > /sys/class/graphics/fb0/stride
fi
[ -f $SYS/display ] || printf '%s\n' screen=on locked=0 focus=com.android.launcher3/com.android.launcher3.Launcher > $SYS/display
[ -f $SYS/battery ] || cp /system/etc/battery.default $SYS/battery
[ -f $LOG ] || { : > $LOG; chmod 666 $LOG; alog I init "init second stage started"; alog I SystemServer "Entered the Android system server!"; }

# The system packages' APKs: a manifest (binary XML) each, read by the package manager's scan like any APK.
mkapk() {
	[ -f "$1" ] && return
	mkdir -p "${1%/*}" /data/local/tmp/apk.$$
	printf "$2" | $AWK -f /system/etc/mkaxml.awk > /data/local/tmp/apk.$$/AndroidManifest.xml
	(cd /data/local/tmp/apk.$$ && $LIBEXEC/zip -q -X "$1" AndroidManifest.xml)
	rm -rf /data/local/tmp/apk.$$
}
mkapk /system/framework/framework-res.apk "manifest\tpackage=android\tversionCode=29\tversionName=10
permission-group\tname=android.permission-group.CAMERA\tlabel=Camera
permission-group\tname=android.permission-group.LOCATION\tlabel=Location
permission-group\tname=android.permission-group.STORAGE\tlabel=Storage
permission\tname=android.permission.CAMERA\tpermissionGroup=android.permission-group.CAMERA\tlabel=take pictures and videos\tdescription=This app can take pictures and record videos using the camera.\tprotectionLevel=dangerous
permission\tname=android.permission.ACCESS_FINE_LOCATION\tpermissionGroup=android.permission-group.LOCATION\tlabel=access precise location\tdescription=This app can get your location based on GPS or network location sources.\tprotectionLevel=dangerous
permission\tname=android.permission.READ_EXTERNAL_STORAGE\tpermissionGroup=android.permission-group.STORAGE\tlabel=read the contents of your shared storage\tdescription=Allows the app to read the contents of your shared storage.\tprotectionLevel=dangerous
permission\tname=android.permission.INTERNET\tlabel=have full network access\tdescription=Allows the app to create network sockets and use custom network protocols.\tprotectionLevel=normal
permission\tname=android.permission.WRITE_SECURE_SETTINGS\tlabel=modify secure system settings\tdescription=Allows the app to modify the system's secure settings data.\tprotectionLevel=signature|privileged|development\n"
mkapk /system/priv-app/Settings/Settings.apk "manifest\tpackage=com.android.settings\tversionCode=29\tversionName=10\n"
mkapk /system/priv-app/SettingsProvider/SettingsProvider.apk "manifest\tpackage=com.android.providers.settings\tversionCode=29\tversionName=10\n"
mkapk /system/priv-app/ContactsProvider/ContactsProvider.apk "manifest\tpackage=com.android.providers.contacts\tversionCode=29\tversionName=10\n"
mkapk /system/priv-app/MediaProvider/MediaProvider.apk "manifest\tpackage=com.android.providers.media\tversionCode=29\tversionName=10\n"
mkapk /system/priv-app/Launcher3/Launcher3.apk "manifest\tpackage=com.android.launcher3\tversionCode=29\tversionName=10\n"
mkapk /system/priv-app/Shell/Shell.apk "manifest\tpackage=com.android.shell\tversionCode=29\tversionName=10
permission\tname=com.android.shell.permission.BUGREPORT\tlabel=bug reports\tdescription=Allows the shell to take bug reports.\tprotectionLevel=signature\n"

# The contacts provider's database (its tables, with the columns the provider keeps) and the media store.
db=/data/data/com.android.providers.contacts/databases/contacts2.db
if [ ! -f $db ]; then
	mkdir -p ${db%/*}
	sql $db "CREATE TABLE accounts (_id INTEGER PRIMARY KEY AUTOINCREMENT, account_name TEXT, account_type TEXT, data_set TEXT);
	CREATE TABLE packages (_id INTEGER PRIMARY KEY AUTOINCREMENT, package TEXT NOT NULL);
	CREATE TABLE mimetypes (_id INTEGER PRIMARY KEY AUTOINCREMENT, mimetype TEXT NOT NULL);
	CREATE TABLE groups (_id INTEGER PRIMARY KEY AUTOINCREMENT, package_id INTEGER, account_id INTEGER, sourceid TEXT, version INTEGER NOT NULL DEFAULT 1,
		dirty INTEGER NOT NULL DEFAULT 0, title TEXT, title_res INTEGER, notes TEXT, system_id TEXT, deleted INTEGER NOT NULL DEFAULT 0,
		group_visible INTEGER NOT NULL DEFAULT 0, should_sync INTEGER NOT NULL DEFAULT 1, auto_add INTEGER NOT NULL DEFAULT 0,
		favorites INTEGER NOT NULL DEFAULT 0, group_is_read_only INTEGER NOT NULL DEFAULT 0, sync1 TEXT, sync2 TEXT, sync3 TEXT, sync4 TEXT);
	CREATE TABLE contacts (_id INTEGER PRIMARY KEY AUTOINCREMENT, name_raw_contact_id INTEGER, photo_id INTEGER, photo_file_id INTEGER,
		custom_ringtone TEXT, send_to_voicemail INTEGER NOT NULL DEFAULT 0, times_contacted INTEGER NOT NULL DEFAULT 0, last_time_contacted INTEGER,
		starred INTEGER NOT NULL DEFAULT 0, pinned INTEGER NOT NULL DEFAULT 0, has_phone_number INTEGER NOT NULL DEFAULT 0, lookup TEXT,
		status_update_id INTEGER, contact_last_updated_timestamp INTEGER);
	CREATE TABLE raw_contacts (_id INTEGER PRIMARY KEY AUTOINCREMENT, account_id INTEGER, sourceid TEXT, raw_contact_is_read_only INTEGER NOT NULL DEFAULT 0,
		version INTEGER NOT NULL DEFAULT 1, dirty INTEGER NOT NULL DEFAULT 0, deleted INTEGER NOT NULL DEFAULT 0, contact_id INTEGER,
		aggregation_mode INTEGER NOT NULL DEFAULT 0, custom_ringtone TEXT, send_to_voicemail INTEGER NOT NULL DEFAULT 0,
		times_contacted INTEGER NOT NULL DEFAULT 0, last_time_contacted INTEGER, starred INTEGER NOT NULL DEFAULT 0, pinned INTEGER NOT NULL DEFAULT 0,
		display_name TEXT, display_name_alt TEXT, display_name_source INTEGER NOT NULL DEFAULT 0, phonetic_name TEXT, sort_key TEXT,
		sync1 TEXT, sync2 TEXT, sync3 TEXT, sync4 TEXT);
	CREATE TABLE data (_id INTEGER PRIMARY KEY AUTOINCREMENT, package_id INTEGER, mimetype_id INTEGER NOT NULL, raw_contact_id INTEGER NOT NULL,
		hash_id TEXT, is_read_only INTEGER NOT NULL DEFAULT 0, is_primary INTEGER NOT NULL DEFAULT 0, is_super_primary INTEGER NOT NULL DEFAULT 0,
		data_version INTEGER NOT NULL DEFAULT 0, data1 TEXT, data2 TEXT, data3 TEXT, data4 TEXT, data5 TEXT, data6 TEXT, data7 TEXT, data8 TEXT,
		data9 TEXT, data10 TEXT, data11 TEXT, data12 TEXT, data13 TEXT, data14 TEXT, data15 TEXT,
		data_sync1 TEXT, data_sync2 TEXT, data_sync3 TEXT, data_sync4 TEXT, carrier_presence INTEGER NOT NULL DEFAULT 0);
	INSERT INTO mimetypes (mimetype) VALUES $(for m in email_v2 im nickname organization phone_v2 sip_address name postal-address_v2 identity photo \
		group_membership note website contact_event relation; do print -n "('vnd.android.cursor.item/$m'),"; done | sed 's/,$//');"
fi
db=/data/data/com.android.providers.media/databases/external.db
if [ ! -f $db ]; then
	mkdir -p ${db%/*}
	sql $db "CREATE TABLE files (_id INTEGER PRIMARY KEY AUTOINCREMENT, _data TEXT UNIQUE COLLATE NOCASE, _size INTEGER, mime_type TEXT,
		date_added INTEGER, date_modified INTEGER, title TEXT);"
fi
[ -f /cache/recovery/last_log ] || print "Starting recovery (pid 1) on $(date)" > /cache/recovery/last_log
