using System;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Belbero.Controls
{
    public class EnergyChart : Control
    {
        public ObservableCollection<long> Values { get; } = new();
        public double BarWidth { get; set; } = 8;
        public double BarGap { get; set; } = 3;
        public IBrush? BarBrush { get; set; }          // null → Ember
        public IBrush? BarFillBrush { get; set; }      // null → Ember avec 55% alpha
        public IBrush? GridBrush { get; set; }         // null → Edge

        // Values added or removed once the chart is shown are drawn at once.
        public EnergyChart() => Values.CollectionChanged += (_, _) => InvalidateVisual();

        public override void Render(DrawingContext ctx)
        {
            var vals = Values;                 // dernier = plus récent = droite (axe temps)
            var bh = Bounds.Height; var w = Bounds.Width;
            if (bh <= 0 || w <= 0) return;
            // The scale is at least 1, so the division below never divides by zero. Bars are
            // scaled against the largest value.
            var mx = Math.Max(1.0, vals.Count > 0 ? vals.Max() : 1);
            // grille 4 lignes
            var gridPen = new Pen(GridBrush ?? new ImmutableSolidColorBrush(Color.FromRgb(0x2B, 0x28, 0x30)), 1);
            for (int i = 0; i <= 4; i++)
            {
                // Lines run from y=3 to y=bh-3, the same band the bars are scaled into.
                double y = 3 + (bh - 6) * i / 4d;
                ctx.DrawLine(gridPen, new Point(0, y), new Point(w, y));
            }
            // Only whole bars are counted. For example, width 110 with step 11 gives 10 bars.
            var step = BarWidth + BarGap; var slots = (int)(w / step);
            if (vals.Count == 0) return;
            // Keeps only the newest values, and x0 pushes them to the right. With 3 values and 10
            // slots, x0 is 7 and the bars start at 77, 88 and 99.
            int start = Math.Max(0, vals.Count - slots);
            int n = vals.Count - start; int x0 = slots - n;
            var barBrush = BarBrush ?? new ImmutableSolidColorBrush(Color.FromRgb(0xFF, 0x7A, 0x2E));
            var fillBrush = BarFillBrush ?? new ImmutableSolidColorBrush(Color.FromArgb(0x8C, 0xFF, 0x7A, 0x2E));
            for (int j = 0; j < n; j++)
            {
                // Bars are at least 1 px tall, so zero values stay visible.
                double hh = Math.Max(1.0, vals[start + j] / mx * (bh - 6));
                double px = (x0 + j) * step;
                var r = new Rect(px, bh - 3 - hh, BarWidth, hh);
                ctx.DrawRectangle(fillBrush, new Pen(barBrush, 0.5), r);
            }
        }
    }
}
