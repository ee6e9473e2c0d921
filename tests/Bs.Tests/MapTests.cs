using System;
using System.Linq;
using Bs;
using Bs.Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Bs.Tests
{
    public class MapTests : Engine
    {
        readonly ITestOutputHelper mOut;
        public MapTests(ITestOutputHelper output) { mOut = output; }

        [Fact]
        public void Scratch()
        {
            var host = new GameHost();
            host.Start(DataPath);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            BsGame game = null;
            string last = "";
            for (int f = 0; f < 3000; f++)
            {
                host.Execute("frames 1");
                game = game ?? UnityEngine.Object.FindObjectOfType<BsGame>();
                string s = game == null ? "-" : game.Action + " " + (game.CurrentMap == null ? "" : game.CurrentMap.Control.ToString());
                if (s != last) { mOut.WriteLine(f + " " + sw.ElapsedMilliseconds + " " + s); last = s; }
                if (game != null && game.Action == BsGame.Actions.GamePlay && f > 0) break;
            }
            var map = game.CurrentMap;
            mOut.WriteLine("mixed " + map.IsMixed + " fit " + map.IsFitting() + " built " + map.IsBuilt);
            foreach (var l in map.Layers) mOut.WriteLine(l.name + " " + l.Sliding + " " + l.Mesh.Sprites.Count + " " + l.Mesh.Sprites.Sum(s => s.GetVertices.Count));
            map.SetSolved();
            for (int f = 0; f < 600; f++)
            {
                host.Execute("frames 1");
                string s = game.Action + " " + (game.CurrentMap == null ? "" : game.CurrentMap.Control.ToString()) + " " + game.CurrentLevel?.State;
                if (s != last) { mOut.WriteLine(f + " " + sw.ElapsedMilliseconds + " " + s); last = s; }
            }
        }
    }
}
