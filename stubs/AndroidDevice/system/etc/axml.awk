# Stand-in for an Android device: reads Android's binary XML (AndroidManifest.xml inside an APK) as the byte
# values that od prints and writes each start element as a line: NAME<TAB>attribute=value<TAB>...
# Chunks: the XML header (type 3), the string pool (1: UTF-8 or UTF-16 strings), start elements (0x102).
function u16(o) { return b[o] + b[o + 1] * 256 }
function u32(o) { return u16(o) + u16(o + 2) * 65536 }
function pool(o,    cnt, utf8, start, i, p, len, s, j) {
	cnt = u32(o + 8); utf8 = int(u32(o + 16) / 256) % 2; start = o + u32(o + 20)
	for (i = 0; i < cnt; i++) {
		p = start + u32(o + u16(o + 2) + 4 * i); s = ""
		if (utf8) {
			p += b[p] >= 128 ? 2 : 1
			len = b[p]; p++
			if (len >= 128) { len = (len - 128) * 256 + b[p]; p++ }
			for (j = 0; j < len; j++) s = s sprintf("%c", b[p + j])
		} else {
			len = u16(p); p += 2
			if (len >= 32768) { len = (len - 32768) * 65536 + u16(p); p += 2 }
			for (j = 0; j < len; j++) s = s sprintf("%c", u16(p + 2 * j))
		}
		str[i] = s
	}
}
function element(o,    e, as, az, ac, i, a, raw, type, data, line) {
	e = o + u16(o + 2); as = u16(e + 8); az = u16(e + 10); ac = u16(e + 12)
	line = str[u32(e + 4)]
	for (i = 0; i < ac; i++) {
		a = e + as + i * az; raw = u32(a + 8); type = b[a + 15]; data = u32(a + 16)
		line = line "\t" str[u32(a + 4)] "=" (raw != 4294967295 ? str[raw] : type == 3 ? str[data] : type == 18 ? (data ? "true" : "false") : data)
	}
	print line
	found = 1
}
{ for (i = 1; i <= NF; i++) b[n++] = $i + 0 }
END {
	if (n < 8 || u16(0) != 3) exit 1
	for (o = u16(2); o + 8 <= n; o += size) {
		size = u32(o + 4)
		if (size < 8) exit 1
		if (u16(o) == 1) pool(o)
		else if (u16(o) == 258) element(o)
	}
	exit !found
}
