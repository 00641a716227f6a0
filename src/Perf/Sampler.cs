/*
 * Keeps the latest samples in a ring buffer, up to the constructor's capacity, and reports their
 * mean and median. `Sample` appends until the list is full, then overwrites the slot at `_next`,
 * which wraps at the list's capacity.
 */
using System.Collections.Generic;
using System.Linq;

namespace Perf {
    public class Sampler {
        private List<float> _samples;
        private List<float> _sortBuf;
        private int _next;

        public Sampler(int capacity) {
            _samples = new List<float>(capacity);
            _sortBuf = new List<float>(capacity);
        }

        public void Sample(float s) {
            if (_next >= _samples.Count) {
                _samples.Add(s);
            } else {
                _samples[_next] = s;
            }

            _next = (_next + 1) % _samples.Capacity;
        }

        /// <summary>
        /// With no samples this is 0 divided by 0, so it returns NaN, matching `Median`.
        /// </summary>
        public float Mean() {
            return _samples.Sum() / _samples.Count;
        }

        public float Median() {
            if (_samples.Count == 0) { return float.NaN; }
            
            // Sorting a copy leaves `_samples` in ring order; e.g. {3, 1, 2, 5} sorts to {1, 2, 3,
            // 5} and gives (2 + 3) / 2 = 2.5.
            _sortBuf.Clear();
            foreach (var s in _samples) {
                _sortBuf.Add(s);
            }
            _sortBuf.Sort();

            var mid = _sortBuf.Count / 2;
            if (_sortBuf.Count % 2 == 1) { 
                return _sortBuf[mid];
            }
            return (_sortBuf[mid - 1] + _sortBuf[mid]) / 2;
        }

        public int NumSamples() {
            return _samples.Count;
        }

        public void Clear() {
            _samples.Clear();
            _next = 0;
        }
    }
}
