using System;

public class RandomSeq {
    private static readonly Random _rng;
    static RandomSeq() {
        _rng = new Random();
    }

    public static int GenerateSeed() {
        // The mask keeps 15 bits, so seeds fall in [0, 32767], the same range Next produces.
        return _rng.Next() & 0x7fff;
    }

    // 32-bit LCG, only taking top 15 bits of result of each step
    // see https://en.wikipedia.org/wiki/Linear_congruential_generator
    public static int Next(int prev) {
        // The long arithmetic keeps prev * 214013 from overflowing int. The same prev always
        // yields the same next value.
        return (int)((((long)prev * 214013L + 2531011L) >> 16) & 0x7fff);
    }

    /// <summary>
    /// Advances the sequence n steps; n of 0 or less returns prev unchanged.
    /// </summary>
    public static int NextN(int prev, int n) {
        int next = prev;
        for (int i = 0; i < n; i++) {
            next = Next(next);
        }
        return next;
    }
}
