# Stand-in for an Android device: writes Android's binary XML, as the manifest of an APK (system packages, tests).
# Input lines NAME<TAB>attribute=value<TAB>...: the first is the root element, the others its children.
# Values of digits only are written as integers, the others as strings (UTF-8 string pool).
function w16(v) { out[m++] = v % 256; out[m++] = int(v / 256) % 256 }
function w32(v) { w16(v % 65536); w16(int(v / 65536)) }
function id(s) { if (!(s in idx)) { idx[s] = cnt; strs[cnt++] = s }; return idx[s] }
{
	e[NR] = $0; na = split($0, f, "\t"); id(f[1])
	for (i = 2; i <= na; i++) { k = index(f[i], "="); id(substr(f[i], 1, k - 1)); if (substr(f[i], k + 1) !~ /^[0-9]+$/) id(substr(f[i], k + 1)) }
}
END {
	for (i = 0; i < cnt; i++) { off[i] = dlen; dlen += length(strs[i]) + 3 }
	plen = 28 + 4 * cnt + dlen; pad = (4 - plen % 4) % 4; plen += pad
	total = 8 + plen
	for (r = 1; r <= NR; r++) total += 36 + 20 * (split(e[r], f, "\t") - 1) + 24
	w16(3); w16(8); w32(total)
	w16(1); w16(28); w32(plen); w32(cnt); w32(0); w32(256); w32(28 + 4 * cnt); w32(0)
	for (i = 0; i < cnt; i++) w32(off[i])
	for (i = 0; i < cnt; i++) {
		out[m++] = length(strs[i]); out[m++] = length(strs[i])
		for (j = 1; j <= length(strs[i]); j++) for (c = 1; c < 256; c++) if (sprintf("%c", c) == substr(strs[i], j, 1)) { out[m++] = c; break }
		out[m++] = 0
	}
	for (i = 0; i < pad; i++) out[m++] = 0
	start(1)
	for (r = 2; r <= NR; r++) { start(r); end(r) }
	end(1)
	for (i = 0; i < m; i++) printf "%c", out[i]
}
function start(r,    f, na, i, k, v) {
	na = split(e[r], f, "\t")
	w16(258); w16(16); w32(36 + 20 * (na - 1)); w32(r); w32(4294967295)
	w32(4294967295); w32(idx[f[1]]); w16(20); w16(20); w16(na - 1); w16(0); w16(0); w16(0)
	for (i = 2; i <= na; i++) {
		k = index(f[i], "="); v = substr(f[i], k + 1)
		w32(4294967295); w32(idx[substr(f[i], 1, k - 1)])
		if (v ~ /^[0-9]+$/) { w32(4294967295); w16(8); out[m++] = 0; out[m++] = 16; w32(v) }
		else { w32(idx[v]); w16(8); out[m++] = 0; out[m++] = 3; w32(idx[v]) }
	}
}
function end(r,    g) { split(e[r], g, "\t"); w16(259); w16(16); w32(24); w32(r); w32(4294967295); w32(4294967295); w32(idx[g[1]]) }
