/*
 * Builds the application's look in code: a resource dictionary of twenty named brushes whose
 * values come from Palette builder methods, then a long run of styles keyed on style classes. The
 * dictionary is attached to the root Styles first so the local Resource helper can resolve brushes
 * from it, and each style captures whatever brush object that lookup returns at that moment. Most
 * layout rules come in pairs: a wide rule, then a later rule that starts from Narrow(). In
 * Avalonia a later matching style overrides an earlier one, so adding the class "narrow" to an
 * ancestor switches its descendants from single-row layouts to stacked ones. Template-part styles
 * reach inside control templates by type and, for chips, env buttons and slider tracks, also by
 * element name.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

public partial class ThemeStyles
{
    /// <summary>
    /// Fills rootInstance with its resources and styles in one pass. Each call replaces Resources
    /// and appends another full set of styles, so a second call on the same instance would leave
    /// duplicate styles behind.
    /// </summary>
    public static void PopulateThemeStyles(IServiceProvider serviceProvider, Styles rootInstance)
    {
        var resources = new ResourceDictionary();
        // Count is 0 on a fresh dictionary, so this reserves room for exactly the twenty entries
        // added below. A new brush key means raising the 20 as well; otherwise the dictionary
        // simply grows past its reserved size.
        resources.EnsureCapacity(resources.Count + 20);
        // AddDeferred stores the builder rather than its result. Avalonia runs the builder the
        // first time the key is looked up, so a brush that no lookup asks for is never built.
        resources.AddDeferred("Plane", Palette.BuildPlane);
        resources.AddDeferred("Surface", Palette.BuildSurface);
        resources.AddDeferred("Surface2", Palette.BuildSurface2);
        resources.AddDeferred("Surface3", Palette.BuildSurface3);
        resources.AddDeferred("SurfaceHi", Palette.BuildSurfaceHi);
        resources.AddDeferred("Edge", Palette.BuildEdge);
        resources.AddDeferred("EdgeStrong", Palette.BuildEdgeStrong);
        resources.AddDeferred("Grid", Palette.BuildGrid);
        resources.AddDeferred("Ink", Palette.BuildInk);
        resources.AddDeferred("Ink2", Palette.BuildInk2);
        resources.AddDeferred("Ink3", Palette.BuildInk3);
        resources.AddDeferred("Accent", Palette.BuildAccent);
        resources.AddDeferred("AccentHi", Palette.BuildAccentHi);
        resources.AddDeferred("AccentDim", Palette.BuildAccentDim);
        resources.AddDeferred("Good", Palette.BuildGood);
        resources.AddDeferred("Warning", Palette.BuildWarning);
        resources.AddDeferred("Serious", Palette.BuildSerious);
        resources.AddDeferred("Critical", Palette.BuildCritical);
        resources.AddDeferred("Neutral", Palette.BuildNeutral);
        resources.AddDeferred("BrandGrad", Palette.BuildBrandGrad);
        // This must happen before any Resource call below. Resource looks keys up through
        // rootInstance, and until this assignment none of these keys are in its dictionary.
        rootInstance.Resources = resources;

        // Resolves a key once, with no theme variant, and returns the brush object itself. Setters
        // therefore hold a fixed value, not a dynamic reference, so replacing a dictionary entry
        // later does not recolour styles already built. If the key is missing, value keeps its
        // default of null, and that null is passed to the setter as it is.
        object Resource(string key)
        {
            rootInstance.TryGetResource(key, null, out var value);
            return value;
        }

        // Starts every narrow selector at any element that carries the class "narrow", then steps
        // to its descendants at any depth. Narrow rules therefore match only controls nested under
        // such an element. The lambdas that call this ignore their x argument and build from this
        // chain instead.
        Selector Narrow() => Selectors.Class(null, "narrow").Descendant();

        // Every Window takes Surface as its background. No class is needed.
        rootInstance.Add(new Style(x => x.OfType<Window>())
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, Resource("Surface")) }
        });
        // TextBlocks with class "h1" get size 15, semibold, in Ink. The "sub" and "flabel" rules
        // below use the dimmer Ink3 at sizes 11 and 10.
        rootInstance.Add(new Style(x => x.OfType<TextBlock>().Class("h1"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Resource("Ink")),
                new Setter(TextBlock.FontSizeProperty, 15d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold)
            }
        });
        rootInstance.Add(new Style(x => x.OfType<TextBlock>().Class("sub"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Resource("Ink3")),
                new Setter(TextBlock.FontSizeProperty, 11d)
            }
        });
        // Unlike the other text classes, flabel also centres itself vertically within its layout
        // slot.
        rootInstance.Add(new Style(x => x.OfType<TextBlock>().Class("flabel"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Resource("Ink3")),
                new Setter(TextBlock.FontSizeProperty, 10d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        });
        // A "card" Border gets a Surface2 fill, a 1-pixel Edge outline and a corner radius of 10.
        rootInstance.Add(new Style(x => x.OfType<Border>().Class("card"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Resource("Surface2")),
                new Setter(Border.BorderBrushProperty, Resource("Edge")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(10, 10, 10, 10))
            }
        });
        // Chips replace the RadioButton template entirely. The template content is a factory
        // delegate, so each chip gets its own visual tree from Palette.BuildChipTemplate whenever
        // the template is applied.
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("chip"))
        {
            Setters =
            {
                new Setter(TemplatedControl.ForegroundProperty, Resource("Ink2")),
                new Setter(TemplatedControl.FontSizeProperty, 11d),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(9, 3, 9, 3)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 6, 0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
                {
                    Content = new Func<IServiceProvider, object>(Palette.BuildChipTemplate)
                })
            }
        });
        // Reaches into the chip template for the Border named "chipRoot". The template from
        // BuildChipTemplate must keep that name, or hover and checked colours silently stop applying.
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("chip").Class(":pointerover").Template().OfType<Border>().Name("chipRoot"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Resource("AccentDim")),
                new Setter(Border.BorderBrushProperty, Resource("Accent"))
            }
        });
        // This checked rule is added after the hover rule. A checked chip under the pointer
        // therefore keeps the solid Accent fill instead of the hover's AccentDim.
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("chip").Class(":checked").Template().OfType<Border>().Name("chipRoot"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Resource("Accent")),
                new Setter(Border.BorderBrushProperty, Resource("Accent"))
            }
        });
        // The checked foreground is set on the RadioButton itself. The fill, by contrast, lands on
        // the template's chipRoot border.
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("chip").Class(":checked"))
        {
            Setters = { new Setter(TemplatedControl.ForegroundProperty, Resource("Plane")) }
        });
        // Env buttons are larger and bold, with wider padding than chips. Their template comes
        // from Palette.BuildEnvTemplate.
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("env"))
        {
            Setters =
            {
                new Setter(TemplatedControl.ForegroundProperty, Resource("Ink2")),
                new Setter(TemplatedControl.FontSizeProperty, 12d),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.Bold),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 6, 14, 6)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 8, 0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
                {
                    Content = new Func<IServiceProvider, object>(Palette.BuildEnvTemplate)
                })
            }
        });
        // Depends on the env template from BuildEnvTemplate naming its Border "envRoot".
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("env").Class(":pointerover").Template().OfType<Border>().Name("envRoot"))
        {
            Setters = { new Setter(Border.BorderBrushProperty, Resource("Accent")) }
        });
        // Only env buttons that also carry "local" or "prod" get a checked fill. A checked env
        // button with neither class keeps its base look, apart from the hover border. The border
        // brush here is a fixed colour literal, not a palette key.
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("env").Class("local").Class(":checked").Template().OfType<Border>().Name("envRoot"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Resource("Good")),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF3DFFA0u))
            }
        });
        // ImmutableSolidColorBrush reads the uint as ARGB, so uint.MaxValue has every channel full
        // and gives opaque white text. The prod rule below does the same.
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("env").Class("local").Class(":checked"))
        {
            Setters = { new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(uint.MaxValue)) }
        });
        // A checked "prod" env button mirrors the local rule, but uses Critical as its fill with
        // its own fixed border colour.
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("env").Class("prod").Class(":checked").Template().OfType<Border>().Name("envRoot"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Resource("Critical")),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFF8A8Au))
            }
        });
        rootInstance.Add(new Style(x => x.OfType<RadioButton>().Class("env").Class("prod").Class(":checked"))
        {
            Setters = { new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(uint.MaxValue)) }
        });
        // Icon buttons set their colours, border and corners on the Button properties. Hover
        // colours come from the next rule.
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("icon"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Resource("Surface3")),
                new Setter(TemplatedControl.ForegroundProperty, Resource("Ink")),
                new Setter(TemplatedControl.BorderBrushProperty, Resource("EdgeStrong")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1, 1, 1, 1)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6, 6, 6, 6)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(10, 4, 10, 4)),
                new Setter(TemplatedControl.FontSizeProperty, 12d),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });
        // Hover colours go onto the ContentPresenter inside the Button template, not onto
        // Button.Background. The selector matches every ContentPresenter in that template, so a
        // template with more than one would colour them all.
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("icon").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Resource("AccentDim")),
                new Setter(ContentPresenter.BorderBrushProperty, Resource("Accent"))
            }
        });
        // Hero buttons stretch in both directions to fill their layout slot, while their content
        // sits at the top-left, inside 18 by 20 padding.
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("hero"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Resource("Surface2")),
                new Setter(TemplatedControl.ForegroundProperty, Resource("Ink")),
                new Setter(TemplatedControl.BorderBrushProperty, Resource("Edge")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1, 1, 1, 1)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(10, 10, 10, 10)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(18, 20, 18, 20)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Top)
            }
        });
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("hero").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Resource("SurfaceHi")),
                new Setter(ContentPresenter.BorderBrushProperty, Resource("Accent"))
            }
        });
        // A mouse press also counts as pointer over. Because this pressed rule is added later, it
        // wins while the button is held, giving Surface3 with an AccentHi border instead of the
        // hover colours.
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("hero").Class(":pressed").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Resource("Surface3")),
                new Setter(ContentPresenter.BorderBrushProperty, Resource("AccentHi"))
            }
        });
        // The Descendant step means a TextBlock with class "heroIcon" at any depth inside a hero
        // button's content is sized to 34.
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("hero").Descendant().OfType<TextBlock>().Class("heroIcon"))
        {
            Setters = { new Setter(TextBlock.FontSizeProperty, 34d) }
        });
        // Primary buttons have no border, since the thickness is 0. They use an Accent fill with
        // Plane text, and their content is centred horizontally.
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("primary"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Resource("Accent")),
                new Setter(TemplatedControl.ForegroundProperty, Resource("Plane")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8, 8, 8, 8)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 8, 14, 8)),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center)
            }
        });
        // Primary hover changes only the background on the template's presenter. The border stays
        // at zero thickness.
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("primary").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Resource("AccentHi")) }
        });
        // The dpad base rule sets only the radius and the cursor. Fill colours for hover and press
        // follow in the next two rules.
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("dpad"))
        {
            Setters =
            {
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(12, 12, 12, 12)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });
        // The hover and press rules repeat the 12 radius on the presenter along with a fixed fill
        // colour. The fill they paint therefore keeps the same rounded corners as the button.
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("dpad").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFF3A3A44u)),
                new Setter(ContentPresenter.CornerRadiusProperty, new CornerRadius(12, 12, 12, 12))
            }
        });
        rootInstance.Add(new Style(x => x.OfType<Button>().Class("dpad").Class(":pressed").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFF4A4A57u)),
                new Setter(ContentPresenter.CornerRadiusProperty, new CornerRadius(12, 12, 12, 12))
            }
        });
        // A "vol" slider is at least 26 tall. The track and thumb rules below shape its inner
        // parts.
        rootInstance.Add(new Style(x => x.OfType<Slider>().Class("vol"))
        {
            Setters = { new Setter(Layoutable.MinHeightProperty, 26d) }
        });
        // TrackBackground is found by name in the Slider template, and only while the slider has
        // the :horizontal pseudo-class. A vertical vol slider gets none of this track styling.
        rootInstance.Add(new Style(x => x.OfType<Slider>().Class("vol").Class(":horizontal").Template().OfType<Border>().Name("TrackBackground"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 7d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(4, 4, 4, 4)),
                new Setter(Border.BackgroundProperty, Resource("Surface3")),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 0))
            }
        });
        // Child() limits this rule to a Border that is a direct child of TrackBackground. That
        // Border takes Accent and the same radius of 4.
        rootInstance.Add(new Style(x => x.OfType<Slider>().Class("vol").Class(":horizontal").Template().OfType<Border>().Name("TrackBackground").Child().OfType<Border>())
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, Resource("Accent")),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(4, 4, 4, 4))
            }
        });
        // An 18 by 18 thumb with a corner radius of 9, half its side, draws as a circle with a
        // 2-pixel Plane ring. This rule has no :horizontal step, so it applies in either
        // orientation.
        rootInstance.Add(new Style(x => x.OfType<Slider>().Class("vol").Template().OfType<Thumb>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Resource("AccentHi")),
                new Setter(TemplatedControl.BorderBrushProperty, Resource("Plane")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(2, 2, 2, 2)),
                new Setter(Layoutable.WidthProperty, 18d),
                new Setter(Layoutable.HeightProperty, 18d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(9, 9, 9, 9))
            }
        });
        // While the pointer is over the thumb, its fill turns opaque white: uint.MaxValue is all
        // ARGB channels at full.
        rootInstance.Add(new Style(x => x.OfType<Slider>().Class("vol").Template().OfType<Thumb>().Class(":pointerover"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(uint.MaxValue)) }
        });
        // Applies to every TextBox, with no class required.
        rootInstance.Add(new Style(x => x.OfType<TextBox>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Resource("Surface")),
                new Setter(TemplatedControl.ForegroundProperty, Resource("Ink")),
                new Setter(TemplatedControl.BorderBrushProperty, Resource("EdgeStrong")),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6, 6, 6, 6))
            }
        });
        // Screen grids get an 18 margin. Under "narrow", the later rule also matches, and its 12
        // replaces the 18.
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("screen"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(18, 18, 18, 18)) }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("screen"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(12, 12, 12, 12)) }
        });
        // Example: eight hero buttons form two rows of four when wide, and four rows of two under
        // narrow. The later narrow rule replaces the column count of 4 with 2.
        rootInstance.Add(new Style(x => x.OfType<UniformGrid>().Class("heroGrid"))
        {
            Setters = { new Setter(UniformGrid.ColumnsProperty, 4) }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<UniformGrid>().Class("heroGrid"))
        {
            Setters = { new Setter(UniformGrid.ColumnsProperty, 2) }
        });
        // "second" is matched on class alone, for any control type wherever it sits. Grid.Column
        // has an effect only when the parent is a Grid. Under narrow the control moves to column
        // 0, row 1, below whatever occupies column 0, row 0.
        rootInstance.Add(new Style(x => x.Is<Control>().Class("second"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 1) }
        });
        rootInstance.Add(new Style(x => Narrow().Is<Control>().Class("second"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 1)
            }
        });
        // The narrow partner adds row spacing but does not clear ColumnSpacing. Both rules match
        // under narrow, so the 14 column spacing still applies alongside the 14 row spacing. The
        // same holds for splitWheel, splitLogs and splitInfo.
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("splitMain"))
        {
            Setters = { new Setter(Grid.ColumnSpacingProperty, 14d) }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("splitMain"))
        {
            Setters = { new Setter(Grid.RowSpacingProperty, 14d) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("splitWheel"))
        {
            Setters = { new Setter(Grid.ColumnSpacingProperty, 14d) }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("splitWheel"))
        {
            Setters = { new Setter(Grid.RowSpacingProperty, 14d) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("splitLogs"))
        {
            Setters = { new Setter(Grid.ColumnSpacingProperty, 14d) }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("splitLogs"))
        {
            Setters = { new Setter(Grid.RowSpacingProperty, 14d) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("splitInfo"))
        {
            Setters = { new Setter(Grid.ColumnSpacingProperty, 14d) }
        });
        // splitInfo uses 12 row spacing under narrow, not the 14 used by the other split grids.
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("splitInfo"))
        {
            Setters = { new Setter(Grid.RowSpacingProperty, 12d) }
        });
        // Only quadGrid has a wide rule. quadGridTight receives spacing only under narrow, through
        // the Or below.
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("quadGrid"))
        {
            Setters = { new Setter(Grid.ColumnSpacingProperty, 12d) }
        });
        // Selectors.Or lets one style serve both classes. Under narrow either grid gets 12 spacing
        // in both directions.
        rootInstance.Add(new Style(x => Selectors.Or(
            Narrow().OfType<Grid>().Class("quadGrid"),
            Narrow().OfType<Grid>().Class("quadGridTight")))
        {
            Setters =
            {
                new Setter(Grid.RowSpacingProperty, 12d),
                new Setter(Grid.ColumnSpacingProperty, 12d)
            }
        });
        // The wide layout places q1 to q4 side by side in columns 0 to 3. Like "second", these are
        // matched on class alone, not scoped to a particular parent grid.
        rootInstance.Add(new Style(x => x.Is<Control>().Class("q1"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 0) }
        });
        rootInstance.Add(new Style(x => x.Is<Control>().Class("q2"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 1) }
        });
        rootInstance.Add(new Style(x => x.Is<Control>().Class("q3"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 2) }
        });
        rootInstance.Add(new Style(x => x.Is<Control>().Class("q4"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 3) }
        });
        // Under narrow, the four items fold into a 2x2 block: q1 at (column 0, row 0), q2 at (1,
        // 0), q3 at (0, 1), q4 at (1, 1). Each narrow rule sets both the row and the column,
        // because the wide rules leave Grid.Row at its default of 0.
        rootInstance.Add(new Style(x => Narrow().Is<Control>().Class("q1"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 0)
            }
        });
        rootInstance.Add(new Style(x => Narrow().Is<Control>().Class("q2"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 0)
            }
        });
        rootInstance.Add(new Style(x => Narrow().Is<Control>().Class("q3"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 1)
            }
        });
        rootInstance.Add(new Style(x => Narrow().Is<Control>().Class("q4"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 1)
            }
        });
        // Controls with class "hideNarrow" disappear under a narrow ancestor. Outside narrow, no
        // rule here touches IsVisible.
        rootInstance.Add(new Style(x => Narrow().Is<Control>().Class("hideNarrow"))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, false) }
        });
        // Child() means only Buttons that are direct children of a head4 grid are placed. A button
        // wrapped in another panel is skipped. Wide: ha1 goes in column 2 and ha2 in column 3,
        // beside earlier content.
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("head4").Child().OfType<Button>().Class("ha1"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 2) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("head4").Child().OfType<Button>().Class("ha2"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 3) }
        });
        // Under narrow, the two header buttons drop to row 1, in columns 0 and 1, with a 10 gap
        // from row 0. ha1 also gets an 8 right margin so it stays apart from ha2.
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("head4"))
        {
            Setters = { new Setter(Grid.RowSpacingProperty, 10d) }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("head4").Child().OfType<Button>().Class("ha1"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 1),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 8, 0))
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("head4").Child().OfType<Button>().Class("ha2"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 1)
            }
        });
        // Every direct child of a wrapRow panel gets an 8 gap on its right and a 4 gap below.
        // Items separate the same way whether they end up side by side or wrapped onto a new line.
        rootInstance.Add(new Style(x => x.OfType<WrapPanel>().Class("wrapRow").Child().Is<Control>())
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 8, 4)) }
        });
        // Wide licRow: name, role and button sit in columns 0, 1 and 2, with a 10 gap between
        // columns.
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("licRow"))
        {
            Setters = { new Setter(Grid.ColumnSpacingProperty, 10d) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("licRow").Child().Is<Control>().Class("licName"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 0) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("licRow").Child().Is<Control>().Class("licRole"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 1) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("licRow").Child().Is<Control>().Class("licBtn"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 2) }
        });
        // Under narrow, all three children share column 0, so column spacing drops to 0 and rows
        // are 8 apart. The name goes in row 0, the role in row 1, and the button in row 2,
        // stretched across the full width.
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("licRow"))
        {
            Setters =
            {
                new Setter(Grid.RowSpacingProperty, 8d),
                new Setter(Grid.ColumnSpacingProperty, 0d)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("licRow").Child().Is<Control>().Class("licName"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 0)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("licRow").Child().Is<Control>().Class("licRole"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 1)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("licRow").Child().Is<Control>().Class("licBtn"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 2),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch)
            }
        });
        // Wide pfRow: pf0 to pf5 fill columns 0 to 5, with a spacing of 6.
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("pfRow"))
        {
            Setters = { new Setter(Grid.ColumnSpacingProperty, 6d) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf0"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 0) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf1"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 1) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf2"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 2) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf3"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 3) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf4"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 4) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf5"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 5) }
        });
        // Under narrow, the six items fold into two columns and four rows. pf0 takes row 0 across
        // both columns; pf1 and pf2 share row 1; pf3 and pf4 share row 2; pf5 takes row 3 across
        // both columns, stretched.
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("pfRow"))
        {
            Setters =
            {
                new Setter(Grid.RowSpacingProperty, 8d),
                new Setter(Grid.ColumnSpacingProperty, 8d)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf0"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 0),
                new Setter(Grid.ColumnSpanProperty, 2)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf1"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 1)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf2"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 1)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf3"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 2)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf4"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 2)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("pfRow").Child().Is<Control>().Class("pf5"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 3),
                new Setter(Grid.ColumnSpanProperty, 2),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch)
            }
        });
        rootInstance.Add(new Style(x => x.OfType<ComboBox>().Class("logCombo"))
        {
            Setters = { new Setter(Layoutable.WidthProperty, 230d) }
        });
        // Setting Width to NaN clears the fixed width back to automatic sizing. Without it, the
        // 230 from the earlier rule would still apply, and Stretch could not widen the box.
        rootInstance.Add(new Style(x => Narrow().OfType<ComboBox>().Class("logCombo"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, double.NaN),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch)
            }
        });
        // Wide netInfo: icon, name, kind, meta and IP fill columns 0 to 4 in one row. Only direct
        // children of the grid are placed.
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netIcon"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 0) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netName"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 1) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netKind"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 2) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netMeta"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 3) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netIp"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 4) }
        });
        // Under narrow, the five items fit two columns and two rows. The icon spans both rows in
        // column 0. Name and kind share column 1, row 0, with kind right-aligned. Meta and IP
        // share column 1, row 1, with meta indented by 10 and IP right-aligned.
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netInfo"))
        {
            Setters = { new Setter(Grid.RowSpacingProperty, 6d) }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netIcon"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 0),
                new Setter(Grid.RowSpanProperty, 2)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netName"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 0)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netKind"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 0),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netMeta"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 1),
                new Setter(Layoutable.MarginProperty, new Thickness(10, 0, 0, 0))
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netInfo").Child().Is<Control>().Class("netIp"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 1),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right)
            }
        });
        // Wide netCtl: nc0, nc1 and nc2 take columns 0 to 2, and ncBw takes column 4. No rule here
        // places anything in column 3.
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netCtl"))
        {
            Setters = { new Setter(Grid.ColumnSpacingProperty, 8d) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netCtl").Child().Is<Control>().Class("nc0"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 0) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netCtl").Child().Is<Control>().Class("nc1"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 1) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netCtl").Child().Is<Control>().Class("nc2"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 2) }
        });
        rootInstance.Add(new Style(x => x.OfType<Grid>().Class("netCtl").Child().Is<Control>().Class("ncBw"))
        {
            Setters = { new Setter(Grid.ColumnProperty, 4) }
        });
        // Under narrow, nc0 to nc2 stay in row 0, columns 0 to 2. ncBw moves to row 1, column 0,
        // spanning three columns so it sits under all three, 8 below them.
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netCtl"))
        {
            Setters = { new Setter(Grid.RowSpacingProperty, 8d) }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netCtl").Child().Is<Control>().Class("nc0"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 0)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netCtl").Child().Is<Control>().Class("nc1"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 1),
                new Setter(Grid.RowProperty, 0)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netCtl").Child().Is<Control>().Class("nc2"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 2),
                new Setter(Grid.RowProperty, 0)
            }
        });
        rootInstance.Add(new Style(x => Narrow().OfType<Grid>().Class("netCtl").Child().Is<Control>().Class("ncBw"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.RowProperty, 1),
                new Setter(Grid.ColumnSpanProperty, 3)
            }
        });
    }
}
