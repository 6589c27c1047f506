#!/usr/bin/env python3
"""Writes the game's XACT files (Bomber Boing.xgs, Wave Bank.xwb, Sound Bank.xsb, Wave Musics.xwb,
Sound Musics.xsb) into the folder given, from silent placeholder waves, in the layout that
MonoGame's AudioEngine, WaveBank and SoundBank readers accept: a "Music" category, the cue
variables Distance and OrientationAngle that Cue.Apply3D sets, and one simple cue a wave."""
import os
import struct
import sys

EFFECTS = ["grito", "i_burn", "salto", "bomba1", "bomba2", "meteorito", "taladro", "ready", "go", "wins", "draw"]
MUSICS = ["menu", "victory", "bgm1", "bgm2", "bgm3", "bgm4"]
CATEGORIES = ["Global", "Default", "Music"]
RATE = 22050
SILENCE = bytes(RATE // 4 * 2)  # a quarter of a second of 16-bit mono silence


def settings():
    names = b"".join(name.encode() + b"\0" for name in CATEGORIES)
    variables = [("Distance", 0x0D, 0.0, 0.0, 1000000.0), ("OrientationAngle", 0x0D, 0.0, -180.0, 180.0)]
    var_names = b"".join(name.encode() + b"\0" for name, *_ in variables)
    header = 77
    cats = header
    cat_size = 10 * len(CATEGORIES)
    vars_ = cats + cat_size
    var_size = 13 * len(variables)
    cat_names = vars_ + var_size
    var_names_off = cat_names + len(names)
    data = b"XGSF" + struct.pack("<HHHIIB", 0, 42, 0, 0, 0, 3)
    data += struct.pack("<7H", len(CATEGORIES), len(variables), 0x16, 0x16, 0, 0, 0)
    data += struct.pack("<11I", cats, vars_, 0, 0, 0, 0, cat_names, var_names_off, 0, 0, 0)
    assert len(data) == header
    for index, _ in enumerate(CATEGORIES):
        # no instance limit, no fades, 0 dB, public (Music also background music)
        data += struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, 0xB4, 0x03 if index == 2 else 0x02)
    for _, flags, init, low, high in variables:
        data += struct.pack("<Bfff", flags, init, low, high)
    return data + names + var_names


def wave_bank(name, count):
    header = 4 + 4 + 4 + 5 * 8
    bank_data = 4 + 4 + 64 + 4 + 4 + 4
    meta = header + bank_data
    entry_size = 24
    play = meta + entry_size * count
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)  # PCM, mono, 22050 Hz, 2-byte blocks, 16 bits
    segments = [(header, bank_data), (meta, entry_size * count), (0, 0), (0, 0), (play, len(SILENCE) * count)]
    data = b"WBND" + struct.pack("<ii", 44, 44) + b"".join(struct.pack("<ii", o, l) for o, l in segments)
    data += struct.pack("<ii", 0, count) + name.encode().ljust(64, b"\0") + struct.pack("<iii", entry_size, 0, 4)
    for index in range(count):
        data += struct.pack("<iiiiii", 0, fmt - (1 << 32), index * len(SILENCE), len(SILENCE), 0, 0)
    return data + SILENCE * count


def sound_bank(wave_bank_name, cues, category):
    header = 74
    bank_names = header
    names = b"\0".join(cue.encode() for cue in cues) + b"\0"
    cue_names = bank_names + 64
    simple = cue_names + len(names)
    sounds = simple + 5 * len(cues)
    data = b"SDBK" + struct.pack("<HHHIIB", 0, 43, 0, 0, 0, 1)
    data += struct.pack("<HHHHBHHH", len(cues), 0, 0, len(cues), 1, len(cues), len(names), 0)
    data += struct.pack("<10I", simple, 0, cue_names, 0, 0, 0, bank_names, 0, 0, sounds)
    assert len(data) == header
    data += wave_bank_name.encode().ljust(64, b"\0") + names
    for index in range(len(cues)):
        data += struct.pack("<BI", 0, sounds + 12 * index)
    for index in range(len(cues)):
        # simple sound: category, 0 dB, no pitch, priority, track, wave bank 0
        data += struct.pack("<BHBhBHHB", 0, category, 0xB4, 0, 0, 0, index, 0)
    return data


def main(folder):
    os.makedirs(folder, exist_ok=True)
    files = {
        "Bomber Boing.xgs": settings(),
        "Wave Bank.xwb": wave_bank("Wave Bank", len(EFFECTS)),
        "Sound Bank.xsb": sound_bank("Wave Bank", EFFECTS, 1),
        "Wave Musics.xwb": wave_bank("Wave Musics", len(MUSICS)),
        "Sound Musics.xsb": sound_bank("Wave Musics", MUSICS, 2),
    }
    for name, data in files.items():
        with open(os.path.join(folder, name), "wb") as out:
            out.write(data)


if __name__ == "__main__":
    main(sys.argv[1])
