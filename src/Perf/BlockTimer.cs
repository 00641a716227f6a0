/*
 * Times a `using` block: the constructor records `Time.realtimeSinceStartup`, and `Dispose` hands
 * the elapsed seconds to the given `Sampler`.
 */
using System;
using UnityEngine;

namespace Perf {
    public class BlockTimer : IDisposable {
        private Sampler _sampler;
        private float _start;

        public BlockTimer(Sampler sampler) {
            _sampler = sampler;
            _start = Time.realtimeSinceStartup;
        }

        public void Dispose() {
            var dur = Time.realtimeSinceStartup - _start;
            _sampler.Sample(dur);
        }
    }
}
