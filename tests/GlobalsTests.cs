/*
 * Tests the shared runtime pieces: capsule tags and their paths, rename descriptors, the
 * case-insensitive string table, the console pane, progress fractions, function specs read by
 * reflection, action expressions and the runtime error collection. Each test builds its own
 * objects. The one exception is the static Car tag, which several tests use as a root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VE_Primitives;
using VE_Primitives.Action;
using VentityGlobals;
using VentityGlobals.CommonModelStructure;
using VentityRuntimeFunctions;
using Xunit;

namespace VentityRuntime.Tests
{
    public class GlobalsTests
    {
        /// <summary>
        /// Root entity-type tag that serves as the parent in several tests. Tags compare by value,
        /// so a freshly built "Car" tag equals this one, as the equality check further down shows.
        /// </summary>
        private static readonly CapsuleTag Car = CapsuleTag.NewForEntityType("Car");

        [Fact]
        public void CapsuleTagsKnowTheirParents()
        {
            // Tags nest: a collection or action can hang off an entity type or off another
            // collection or action. PathParts lists every level from the root, so spin has three
            // parts.
            var wheels = CapsuleTag.NewForCollection(Car, "Wheels");
            var drive = CapsuleTag.NewForAction(Car, "Drive[]");
            var passengers = CapsuleTag.NewForCollection(drive, "Passengers");
            var spin = CapsuleTag.NewForAction(wheels, "Spin[]");

            Assert.Equal(Car, wheels.ParentTag);
            Assert.Equal(drive, passengers.ParentTag);
            Assert.Equal(wheels, spin.ParentTag);
            Assert.Equal(new[] { "Car", "Wheels", "Spin[]" }, spin.PathParts);
            Assert.Equal("Spin[]", spin.TargetName);
            Assert.True(spin.HasParentTag);
            // A macro tag is a root with no parent. Asking a component tag for its parent throws
            // instead of returning null, so code that may hold a root tag must test HasParentTag
            // before reading ParentTag.
            Assert.False(CapsuleTag.NewForMacro("M").HasParentTag);
            Assert.Throws<InvalidOperationException>(() => CapsuleTag.NewForComponent("Engine").ParentTag);
            // A dot separates path parts in a tag, so an entity-type name containing one is
            // refused. This attribute storable string is refused in the same way.
            Assert.Throws<ArgumentException>(() => CapsuleTag.NewForEntityType("Car.Body"));
            Assert.Throws<ArgumentException>(() => CapsuleTag.NewFromStorableString("Attribute:Car.Colour"));
        }

        [Fact]
        public void AncestorsAreWholePathParts()
        {
            var wheels = CapsuleTag.NewForCollection(Car, "Wheels");
            // Carriage starts with the letters of Car, so this checks that ancestry compares whole
            // path parts, not string prefixes.
            var carriageSeats = CapsuleTag.NewForCollection(CapsuleTag.NewForEntityType("Carriage"), "Seats");
            var bus = CapsuleTag.NewForEntityType("Bus");

            Assert.True(wheels.DescendsFrom(Car));
            // A tag counts as descending from itself.
            Assert.True(Car.DescendsFrom(Car));
            Assert.False(carriageSeats.DescendsFrom(Car));
            // ReplaceAncestor swaps the matching root and rebuilds the rest of the path, so
            // Car.Wheels becomes Bus.Wheels.
            Assert.Equal(CapsuleTag.NewForCollection(bus, "Wheels"), wheels.ReplaceAncestor(Car, bus));
            // When the tag does not descend from the old ancestor, the same instance comes back.
            // When the tag is that ancestor, the new ancestor instance itself is returned.
            Assert.Same(carriageSeats, carriageSeats.ReplaceAncestor(Car, bus));
            Assert.Same(bus, Car.ReplaceAncestor(Car, bus));
            // ReplaceTargetName changes only the last path part. An unchanged name returns the
            // same instance, and on a root tag it renames the root.
            Assert.Equal(CapsuleTag.NewForCollection(Car, "Tyres"), wheels.ReplaceTargetName("Tyres"));
            Assert.Same(wheels, wheels.ReplaceTargetName("Wheels"));
            Assert.Equal(bus, Car.ReplaceTargetName("Bus"));
        }

        [Fact]
        public void CapsuleTagsRoundTripAndCompareByValue()
        {
            var drive = CapsuleTag.NewForAction(Car, "Drive[]");

            // The storable form is the node type, a colon, then the dot-joined path, and parsing
            // it back gives an equal tag.
            Assert.Equal("Action:Car.Drive[]", drive.ToStorableString());
            Assert.Equal(drive, CapsuleTag.NewFromStorableString(drive.ToStorableString()));
            // Parsing accepts a lowercase type prefix and splits on the first colon only, so a
            // later colon stays inside the target name b:c.
            var colon = CapsuleTag.NewFromStorableString("collection:A.b:c");
            Assert.Equal(ModelTreeNodeType.Collection, colon.TargetType);
            Assert.Equal("b:c", colon.TargetName);
            // == and != compare by value. The same node type and path are equal even when built
            // from separate parents, while the same path with another node type differs.
            Assert.True(drive == CapsuleTag.NewForAction(CapsuleTag.NewForEntityType("Car"), "Drive[]"));
            Assert.True(drive != CapsuleTag.NewForCollection(Car, "Drive[]"));
            // Equals(null) returns false rather than throwing, and value-equal tags share a hash
            // code, so tags work as dictionary keys.
            Assert.False(drive.Equals(null));
            Assert.Equal(drive.GetHashCode(), CapsuleTag.NewFromStorableString("Action:Car.Drive[]").GetHashCode());
            Assert.Equal("CapsuleTag : Action \"Car.Drive[]\"", drive.ToString());
        }

        [Fact]
        public void RenameDescriptorsDescribeTheRename()
        {
            var rename = new RenameDescriptor(Car, ModelTreeNodeType.Attribute, "Colour", "Paint");

            Assert.Equal("Rename Attribute \"Colour\" to \"Paint\"", rename.ToString());
            // ToFullString right-aligns each label to the widest one and prints unset tags as
            // <null>. Newlines are normalised to \n so the expected text holds on any platform.
            Assert.Equal("RenameDescriptor {\n  ParentTag = EntityType:Car\n   ItemType = Attribute\n    OldName = Colour\n" +
                         "    NewName = Paint\n     OldTag = <null>\n     NewTag = <null>\n}\n",
                rename.ToFullString().Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void StringManagerInternsNamesIgnoringCase()
        {
            var strings = new StringManager();

            // Index 0 belongs to the empty string and has no user name.
            Assert.Equal(0, strings.GetStringIndex(""));
            Assert.Null(strings.GetUserName(0));
            var fish = strings.GetStringIndex("Fish");
            // Lookups ignore case: every spelling gets the first index, and the stored user name
            // keeps the first spelling seen, Fish.
            Assert.Equal(fish, strings.GetStringIndex("FISH"));
            Assert.Equal(fish, strings.GetStringIndex("fish"));
            Assert.Equal("Fish", strings.GetUserName(fish));
            // The next index has not been handed out yet, so it has no name.
            Assert.Null(strings.GetUserName(fish + 1));

            // After 1500 more names the backing array has grown to 2000 entries. Indexes stay
            // consecutive across the 999 to 1000 step, so growth neither skips nor renumbers
            // entries.
            var indexes = Enumerable.Range(0, 1500).Select(i => strings.GetStringIndex("name" + i)).ToArray();
            Assert.Equal(2000, strings.arraySize);
            Assert.Equal("name1499", strings.GetUserName(indexes[1499]));
            Assert.Equal(indexes[999] + 1, indexes[1000]);
        }

        [Fact]
        public void ConsolePaneKeepsEnabledChannelsWithTimestamps()
        {
            var pane = new ConsolePaneWriter();
            var events = new List<TextChangedEventArgs>();
            // Every change raises TextChanged. The handler keeps the event args so their kinds can
            // be checked both after the appends and after the replacements.
            pane.TextChanged += (sender, e) => events.Add(e);

            pane.Append("start");
            // A fresh pane does not keep Reporting output, so hidden never appears, while the
            // Warning and ModelExecution lines are kept.
            pane.AppendWithTimestamp(ConsolePaneWriter.Channel.Reporting, "hidden");
            pane.AppendWithTimestamp(ConsolePaneWriter.Channel.Warning, "careful");
            pane.AppendWithTimestamp(ConsolePaneWriter.Channel.ModelExecution, "running");

            // Each append ends its line with a newline. Splitting therefore gives start, the two
            // timestamped lines, then an empty fourth entry, which also shows that hidden was
            // dropped.
            var lines = pane.Text.Split('\n');
            Assert.Equal("start", lines[0]);
            Assert.EndsWith(": careful", lines[1]);
            // A timestamped line is a parseable date-time followed by ": " and the message.
            Assert.True(DateTime.TryParse(lines[1].Substring(0, lines[1].Length - ": careful".Length), out _));
            Assert.EndsWith(": running", lines[2]);
            Assert.Equal("", lines[3]);
            Assert.Equal("start", events[0].AppendedText);
            Assert.All(events, e => Assert.Equal(TextChangedEventArgs.EventType.Append, e.ChangeType));

            // ReplaceAll and Clear both raise Replace events, and their AppendedText is null.
            pane.ReplaceAll("fresh");
            Assert.Equal("fresh", pane.Text);
            pane.Clear();
            Assert.Equal("", pane.Text);
            Assert.Equal(TextChangedEventArgs.EventType.Replace, events.Last().ChangeType);
            Assert.Null(events.Last().AppendedText);
        }

        [Fact]
        public void ProgressIsAFractionAndZeroWithoutATotal()
        {
            // The percent properties return fractions: 1 of 4 entity types gives 0.25. The entity
            // totals are left unset, so the entity fractions come back 0 rather than the result of
            // dividing by a zero total.
            var progress = new ReportProgressIndicator { TotalEntityTypes = 4, EntityTypesProcessed = 1, EntitesProcessed = 3 };

            Assert.Equal(0.25, progress.EntityTypesPercentProcessed);
            Assert.Equal(0, progress.EntitiesPercentProcessed);
            Assert.Equal(0, progress.EntitiesForTypePercentProcessed);
        }

        [Fact]
        public void FunctionSpecsAndIdentifierCategories()
        {
            // Each spec is read by reflection from the attribute on one overload, so the parameter
            // types must match exactly: two doubles for Max, five for Min.
            var max = typeof(CustomFunctions).GetMethod("Max", new[] { typeof(double), typeof(double) })
                .GetCustomAttribute<VentityFuncSpecAttribute>();
            // Given a minimum of 5 and a maximum of 2, both bounds read back as 5.
            var bounded = new VentityFuncSpecAttribute("F", "d", "F(x)", ObjectIdentifierType.Numerical, 5, 2);
            // A spec built from a name alone has type Unknown and a maximum of 0 arguments.
            var plain = new VentityFuncSpecAttribute("G");

            var min5 = typeof(CustomFunctions).GetMethod("Min", Enumerable.Repeat(typeof(double), 5).ToArray())
                .GetCustomAttribute<VentityFuncSpecAttribute>();
            Assert.Equal("Returns the minimum value from the list of 5 inputs.", min5.Description);
            Assert.Equal("Max", max.ShortName);
            Assert.Equal(ObjectIdentifierType.ciFunction, max.ObjectIdentifierType);
            Assert.Equal(5, bounded.MinimumArguments);
            Assert.Equal(5, bounded.MaximumArguments);
            Assert.Equal(ObjectIdentifierType.Unknown, plain.ObjectIdentifierType);
            Assert.Equal(0, plain.MaximumArguments);
            // ToCategory groups identifier types into broader categories, and these cases pin one
            // type to each category.
            Assert.Equal(ObjectIdentifierCategory.Function, bounded.ObjectIdentifierType.ToCategory());
            Assert.Equal(ObjectIdentifierCategory.Variable, ObjectIdentifierType.ReferencedAttribute.ToCategory());
            Assert.Equal(ObjectIdentifierCategory.ModelObjects, ObjectIdentifierType.Entity.ToCategory());
            Assert.Equal(ObjectIdentifierCategory.Collections, ObjectIdentifierType.Conditional.ToCategory());
            Assert.Equal(ObjectIdentifierCategory.Other, ObjectIdentifierType.TimeSeriesTime.ToCategory());
        }

        [Fact]
        public void ActionExpressionsRecompute()
        {
            var level = 3.0;
            var action = new VE_Action("Fill");
            // A flow holds a delegate over captured state. CurrentValue changes only when
            // Recompute runs the delegate, not when the captured state changes.
            var flow = new VE_Action.Flow(() => level * 2);
            var auxiliary = new VE_Action.Auxiliary();

            flow.Recompute();
            level = 5;
            // Still 6: level became 5 after the last Recompute, so the stored value stays stale
            // until the next call gives 10.
            Assert.Equal(6, flow.CurrentValue);
            flow.Recompute();
            Assert.Equal(10, flow.currentValue);
            // An auxiliary built without an expression throws NullReferenceException on Recompute.
            Assert.Throws<NullReferenceException>(() => auxiliary.Recompute());
            Assert.Equal("Fill", action.Name);
        }

        [Fact]
        public void ErrorCollectionCountsEveryAdd()
        {
            var errors = new VModelRunTimeErrorCollection();
            var error = new VModelRuntimeError(VErrorStatus.Severe, "bad", null);

            // Add returns true on every call and keeps duplicates, so the same error object added
            // twice counts 2.
            Assert.True(errors.Add(error));
            Assert.True(errors.Add(error));
            Assert.Equal(2, errors.Count);
            // A VModelRuntimeError reports Runtime as its source.
            Assert.Equal("Runtime", errors.ErrorsOrWarnings[1].SourceDescription);
        }
    }
}
