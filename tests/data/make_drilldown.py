#!/usr/bin/env python3
"""Writes the drill-down geocoder's indexes of the test town from streets/streets.txt, in the
formats GeoBase's RegionFileReader and LocationTrieReader read (little-endian, version 0):

streets/ddgc_regions_USA.lreg: byte major, byte minor, byte subregion levels, byte region levels,
  uint32 offset of each level's records (lowest level first; the top level runs to the end),
  the names (text\\0), then records: uint16 header (level | 0x200 has children), uint32 parent
  offset (0: none), uint32 name offset, uint64 box corners (LatLon.AsInt64), children
  (uint32 offsets, the last one | 0x80000000). Regions: each state (level 1), its cities (level 0).

streets/ddgc_locationtrie_USA.lidx: byte major, byte minor, uint32 root node offset, uint16 flags
  (0: no region tries or number ranges, small location data), the labels, then trie nodes:
  uint16 child count (| 0x8000: no leaves), references { uint16 0, uint32 label offset | length
  << 24, uint32 node offset, uint32 location hash (0x80000000: the whole world) }, leaves (one
  uint32 location tree offset); a location tree: the street's link ids, then 0xFFFFFFFF.
  The root holds one reference per street name, its label the lower-case name.

Run it again after changing the streets: python3 tests/data/make_drilldown.py
"""
import os
import struct

HERE = os.path.dirname(os.path.abspath(__file__))
STREETS = os.path.join(HERE, "streets")


def read_table():
    nodes, links = {}, []
    with open(os.path.join(STREETS, "streets.txt"), encoding="utf-8") as f:
        for line in f:
            fields = [x.strip() for x in line.split("|")]
            if fields[0] == "node":
                nodes[int(fields[1])] = (float(fields[2]), float(fields[3]))
            elif fields[0] == "link":
                links.append((int(fields[1]), int(fields[2]), int(fields[3]), fields[7].split(";"), fields[12], fields[13]))
    return nodes, links


def packed(lat, lon):
    def raw(degrees):
        return int(round((degrees + 180.0) * 11930464.0 / 16.0) * 16)
    return (raw(lat) << 32) | raw(lon)


def regions(nodes, links):
    states = {}
    for _, a, b, _, city, state in links:
        for node in (a, b):
            box = states.setdefault(state, {}).setdefault(city, [90.0, 180.0, -90.0, -180.0])
            lat, lon = nodes[node]
            box[:] = [min(box[0], lat), min(box[1], lon), max(box[2], lat), max(box[3], lon)]
    names = bytearray()
    name_at = {}
    for state, cities in sorted(states.items()):
        for name in [state] + sorted(cities):
            if name not in name_at:
                name_at[name] = 4 + 8 + len(names)
                names += name.encode("utf-8") + b"\0"
    record = lambda children: 2 + 4 + 4 + 16 + 4 * len(children)
    city_start = 4 + 8 + len(names)
    city_at, offset = {}, city_start
    for state, cities in sorted(states.items()):
        for city in sorted(cities):
            city_at[(state, city)] = offset
            offset += record([])
    state_start, state_at = offset, {}
    for state, cities in sorted(states.items()):
        state_at[state] = offset
        offset += record(cities)
    out = struct.pack("<BBBBII", 0, 0, 0, 2, city_start, state_start) + bytes(names)

    def box_of(box):
        return struct.pack("<QQ", packed(box[0], box[1]), packed(box[2], box[3]))
    for state, cities in sorted(states.items()):
        for city in sorted(cities):
            out += struct.pack("<HII", 0, state_at[state], name_at[city]) + box_of(cities[city])
    for state, cities in sorted(states.items()):
        whole = [min(b[0] for b in cities.values()), min(b[1] for b in cities.values()),
                 max(b[2] for b in cities.values()), max(b[3] for b in cities.values())]
        children = [city_at[(state, city)] for city in sorted(cities)]
        children[-1] |= 0x80000000
        out += struct.pack("<HII", 1 | 0x200, 0, name_at[state]) + box_of(whole)
        out += struct.pack("<%dI" % len(children), *children)
    return out


def street_trie(links):
    streets = {}
    for link, _, _, names, _, _ in links:
        for name in names:
            streets.setdefault(name.lower(), []).append(link)
    labels = bytearray()
    label_at = {}
    for name in sorted(streets):
        label_at[name] = 8 + len(labels)
        labels += name.encode("utf-8")
    root = 8 + len(labels)
    offset = root + 2 + 14 * len(streets)
    node_at, tree_at = {}, {}
    for name in sorted(streets):
        node_at[name] = offset
        tree_at[name] = offset + 2 + 4
        offset = tree_at[name] + 4 * (len(streets[name]) + 1)
    out = struct.pack("<BBIH", 0, 0, root, 0) + bytes(labels)
    out += struct.pack("<H", len(streets) | 0x8000)
    for name in sorted(streets):
        out += struct.pack("<HIII", 0, label_at[name] | len(name.encode("utf-8")) << 24, node_at[name], 0x80000000)
    for name in sorted(streets):
        out += struct.pack("<HI", 0, tree_at[name])
        out += struct.pack("<%dI" % (len(streets[name]) + 1), *(streets[name] + [0xFFFFFFFF]))
    return out


if __name__ == "__main__":
    nodes, links = read_table()
    with open(os.path.join(STREETS, "ddgc_regions_USA.lreg"), "wb") as f:
        f.write(regions(nodes, links))
    with open(os.path.join(STREETS, "ddgc_locationtrie_USA.lidx"), "wb") as f:
        f.write(street_trie(links))
