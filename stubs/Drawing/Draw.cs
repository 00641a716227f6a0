// Stand-in for Drawing (the ALINE debug-drawing library): Draw and CommandBuilder with the calls the
// game makes. Everything does nothing; the scopes are IDisposable so `using` works.
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Drawing
{
    public static class Draw
    {
        public static CommandBuilder ingame => new CommandBuilder();

        public static void WireBox(float3 center, float3 size, Color color)
        {
        }
    }

    public struct CommandBuilder
    {
        public struct ScopeColor : IDisposable
        {
            public void Dispose() { }
        }

        public struct ScopeLineWidth : IDisposable
        {
            public void Dispose() { }
        }

        public struct ScopeMatrix : IDisposable
        {
            public void Dispose() { }
        }

        public ScopeColor WithColor(Color color) => new ScopeColor();

        public ScopeLineWidth WithLineWidth(float pixels, bool automaticJoins = true) => new ScopeLineWidth();

        public ScopeMatrix InScreenSpace(Camera camera) => new ScopeMatrix();

        public void Line(float3 a, float3 b, Color color) { }

        public void SolidBox(float3 center, float3 size, Color color) { }

        public void WireBox(float3 center, float3 size, Color color) { }

        public void WireGrid(float3 center, quaternion rotation, int2 cells, float2 totalSize) { }
    }
}
