#!/usr/bin/env python3
"""Writes streets/ddgc_normprofile_USA.lnp, the address normalization profile of the test town,
in the format GeoBase's NormalizationProfileReader reads (version 1.1, little-endian):

  byte major, byte minor, uint32 (unused), uint16 address flags,
  postcode regex\\0, cross-street regex\\0,
  uint16 unit types: { byte type, byte count, values, uint16 0 },
  uint16 sets: { uint16 components|flags, byte region levels, byte positions, uint16 count, values, uint16 0 },
  uint16 exclusion regexes: { regex\\0, byte flags, uint16 0 }
  where a value is text\\0, byte flags (1: approximate), uint16 0.

Run it again after changing the sets below: python3 tests/data/make_normprofile.py
"""
import os
import struct

STREET_NUM_FIRST = 0x01
PREFIX, TYPE_BEFORE, TYPE_AFTER, SUFFIX, STREET_NAME, REGION, COUNTRY = 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40
WHOLE_WORD = 0x00
STATE_LEVEL = 0x02  # two subregion levels (state, city): bit 1 is the state, bit 0 the city

POSTCODE = r"(?<prefix>[0-9]{5})(-[0-9]{4})?"
CROSS_STREET = r"\s(&|and|@)\s"

UNITS = [  # Addresses.UnitType
    (0, ["apt", "apartment"]),
    (3, ["ste", "suite"]),
    (4, ["unit"]),
]

SETS = [  # components, region levels, word position, spellings
    (TYPE_AFTER, 0, WHOLE_WORD, ["st", "street"]),
    (TYPE_AFTER, 0, WHOLE_WORD, ["ave", "avenue", "av"]),
    (TYPE_AFTER, 0, WHOLE_WORD, ["rd", "road"]),
    (TYPE_AFTER, 0, WHOLE_WORD, ["dr", "drive"]),
    (TYPE_AFTER, 0, WHOLE_WORD, ["blvd", "boulevard"]),
    (TYPE_AFTER, 0, WHOLE_WORD, ["ln", "lane"]),
    (TYPE_AFTER, 0, WHOLE_WORD, ["hwy", "highway"]),
    (PREFIX | SUFFIX, 0, WHOLE_WORD, ["n", "north"]),
    (PREFIX | SUFFIX, 0, WHOLE_WORD, ["s", "south"]),
    (PREFIX | SUFFIX, 0, WHOLE_WORD, ["e", "east"]),
    (PREFIX | SUFFIX, 0, WHOLE_WORD, ["w", "west"]),
    (STREET_NAME, 0, WHOLE_WORD, ["1st", "first"]),
    (STREET_NAME, 0, WHOLE_WORD, ["2nd", "second"]),
    (STREET_NAME, 0, WHOLE_WORD, ["3rd", "third"]),
    (REGION, STATE_LEVEL, WHOLE_WORD, ["co", "colorado"]),
    (COUNTRY, 0, WHOLE_WORD, ["usa", "us", "united states"]),
]


def text(s):
    return s.encode("utf-8") + b"\0"


def value(s):
    return text(s) + struct.pack("<BH", 0, 0)


def profile():
    out = struct.pack("<BBIH", 1, 1, 0, STREET_NUM_FIRST) + text(POSTCODE) + text(CROSS_STREET)
    out += struct.pack("<H", len(UNITS))
    for unit_type, names in UNITS:
        out += struct.pack("<BB", unit_type, len(names)) + b"".join(value(n) for n in names) + struct.pack("<H", 0)
    out += struct.pack("<H", len(SETS))
    for components, levels, position, names in SETS:
        out += struct.pack("<HBBH", components, levels, position, len(names))
        out += b"".join(value(n) for n in names) + struct.pack("<H", 0)
    out += struct.pack("<H", 0)
    return out


if __name__ == "__main__":
    path = os.path.join(os.path.dirname(os.path.abspath(__file__)), "streets", "ddgc_normprofile_USA.lnp")
    with open(path, "wb") as f:
        f.write(profile())
