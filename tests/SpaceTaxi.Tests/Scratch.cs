using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;
namespace SpaceTaxi.Tests
{
    public class Scratch
    {
        ITestOutputHelper o; public Scratch(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Explore()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var p = new Play();
            o.WriteLine("boot ms " + sw.ElapsedMilliseconds);
            p.Press(Buttons.A); p.Frames(1);
            o.WriteLine(p.Screen);
            for (int i = 0; i < 60; i++) { p.Frames(5); o.WriteLine($"{p.Taxi.Position.X} {p.Taxi.Position.Y} fuel {p.Taxi.Fuel} h {p.Taxi.Health}"); }
            p.Pad(PlayerIndex.One, Vector2.Zero, 1); p.Frames(40); p.Release();
            for (int i = 0; i < 60; i++) { p.Frames(5); o.WriteLine($"{p.Taxi.Position.X} {p.Taxi.Position.Y} fuel {p.Taxi.Fuel} h {p.Taxi.Health} cam {Game1.cameraPosition}"); }
            sw.Restart(); p.Frames(1000); o.WriteLine("1000 frames ms " + sw.ElapsedMilliseconds);
        }
    }
}
