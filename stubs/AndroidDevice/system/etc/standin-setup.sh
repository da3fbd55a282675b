# Stand-in for an Android device: completes its device root with Android's framework commands (the scripts of
# system/ beside this file) and the Debian programs they use, then boots the framework (init.standin.sh).
# Device.cs SETUP runs it in the device root: $1 = the folder holding system/, $2 = the device's banner.
set -e
[ -d system/bin ] && [ "$(pwd -P)" != / ]
cp -rf --remove-destination "$1/system/." system/
chmod 755 system/bin/* system/etc/*.sh
# BusyBox installed as on a rooted device: its applets in /system/xbin, after toybox's in /system/bin.
for a in $(system/xbin/busybox --list); do [ -e system/xbin/$a ] || ln -s busybox system/xbin/$a; done
mkdir -p system/libexec
for b in sqlite3:xbin ip:bin zip:libexec pamtopng:libexec pamscale:libexec pamflip:libexec pamchannel:libexec pamtopnm:libexec ppmtompeg:libexec; do
	f=$(PATH=/usr/bin:/bin:/usr/sbin:/sbin command -v "${b%:*}")
	cp -fL "$f" "system/${b#*:}/${b%:*}"
	for l in $(ldd "$f" | grep -o '/[^ ]*'); do mkdir -p ".${l%/*}"; cp -fL "$l" ".$l"; done
done
env -i PATH=/sbin:/system/sbin:/system/bin:/system/xbin TMPDIR=/data/local/tmp /usr/sbin/chroot . /system/bin/sh /system/etc/init.standin.sh "$2"
