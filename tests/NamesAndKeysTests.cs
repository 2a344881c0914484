/*
 * Tests turning user names into runtime names and back, reserved-word handling, UIDs for one or
 * more keys, entity key equality, and how collections find and add keyed entities. The reverse
 * name lookups rely on FromUserInputForm having seen the names earlier in the same test. The
 * entity tests use the example cell model with its string manager.
 */
using System.Linq;
using VentityExample;
using VentityGlobals;
using VentityGlobals.Normalize;
using VentityRuntimeFunctions;
using Xunit;

namespace VentityRuntime.Tests
{
    public class NamesAndKeysTests
    {
        [Fact]
        public void UserInputBecomesRuntimeNames()
        {
            // User input is trimmed, inner runs of spaces become one underscore, letters are
            // lowercased and a trailing underscore is dropped.
            Assert.Equal("birth_rate", VarNameNormalizer.FromUserInputForm("  Birth  Rate_"));
            // Symbols become words: $ turns into dollar, # into hashtag and @ into at.
            Assert.Equal("cost_dollar_per_hashtag_at_home", VarNameNormalizer.FromUserInputForm("Cost $ per # @ home"));
            // Reserved words gain a leading underscore. Input already in that form, or carrying
            // extra spaces or a trailing underscore, lands on the same name.
            Assert.Equal("_class", VarNameNormalizer.FromUserInputForm("Class"));
            Assert.Equal("_class", VarNameNormalizer.FromUserInputForm("_class"));
            Assert.Equal("_class", VarNameNormalizer.FromUserInputForm(" Class"));
            Assert.Equal("_switch", VarNameNormalizer.FromUserInputForm("Switch_"));
            // Diagram text keeps its case, and a run of underscores turns into a single space.
            Assert.Equal("Birth rate", VarNameNormalizer.DiagramTextToItemName(" Birth__rate "));
            // Method names keep their case and join words with underscores. Reserved words such as
            // int are prefixed after trimming.
            Assert.Equal("Birth_Rate", VarNameNormalizer.GeneratedCodeMethodName("Birth Rate"));
            Assert.Equal("_int", VarNameNormalizer.GeneratedCodeMethodName("int"));
            Assert.Equal("_int", VarNameNormalizer.GeneratedCodeMethodName("int "));
        }

        [Fact]
        public void ReservedWordsRoundTrip()
        {
            // With false the reserved word gives null, and with true it gets the underscore
            // prefix.
            Assert.Null(ReservedWordNormalizer.Normalize("Class", false));
            Assert.Equal("_while", ReservedWordNormalizer.Normalize("While", true));
            // Only an underscore plus a real reserved word counts, and denormalising strips the
            // prefix again.
            Assert.True(ReservedWordNormalizer.IsNormalizedReservedWord("_while"));
            Assert.False(ReservedWordNormalizer.IsNormalizedReservedWord("_whale"));
            Assert.Equal("while", ReservedWordNormalizer.DeNormalizeReservedWord("_while"));
        }

        [Fact]
        public void RuntimeNamesTurnBackIntoUserNames()
        {
            // These calls record each user spelling so the runtime names below can be mapped back.
            VarNameNormalizer.FromUserInputForm("Fish Tank");
            VarNameNormalizer.FromUserInputForm("Water Region");
            VarNameNormalizer.FromUserInputForm("Region");
            VarNameNormalizer.FromUserInputForm("Age");
            var prefix = NamingService.COLLECTION_VAR_PREFIX;

            Assert.Equal("Fish Tank", VarNameNormalizer.GetDenormalizedString("fish_tank"));
            // A runtime name that was never recorded comes back unchanged.
            Assert.Equal("unknown_name", VarNameNormalizer.GetDenormalizedString("unknown_name"));
            Assert.Equal("Fish Tank", VarNameNormalizer.DenormalizeEntityTypeName("fish_tank"));
            // The collection prefix marks a collection name. Without keys it reads Fish Tank[],
            // and the part after _by_ lists the keys.
            Assert.Equal("Fish Tank[]", VarNameNormalizer.DenormalizeEntityTypeName(prefix + "fish_tank"));
            // water_region resolves to one key matching the recorded Water Region, while
            // region_age splits into the recorded Region and Age.
            Assert.Equal("Fish Tank[Water Region]", VarNameNormalizer.DenormalizeEntityTypeName(prefix + "fish_tank_by_water_region"));
            Assert.Equal("Fish Tank[Region,Age]", VarNameNormalizer.DenormalizeEntityTypeName(prefix + "fish_tank_by_region_age"));
        }

        [Fact]
        public void CapsuleNamesNormalizeForBothKinds()
        {
            // A bracketed capsule name becomes the collection prefix plus the type, _by_, and the
            // keys, all normalised.
            var runtimeName = VarNameNormalizer.NormalizeCapsuleName("Pond Fish[Pond Region,Age]");

            Assert.Equal(NamingService.COLLECTION_VAR_PREFIX + "pond_fish_by_pond_region_age", runtimeName);
            Assert.Equal("Pond Fish[Pond Region,Age]", VarNameNormalizer.DenormalizeEntityTypeName(runtimeName));
            // NamingService builds the same runtime name from the bracketed form.
            Assert.Equal(runtimeName, NamingService.GetCollectionTypeNameFromRuntimeTypeName("Pond Fish[Pond Region,Age]", true));
            Assert.Equal("pond_fish", VarNameNormalizer.NormalizeCapsuleName("Pond Fish"));
            // A blank capsule name gives null, and this plain type name has no definition name.
            Assert.Null(VarNameNormalizer.NormalizeCapsuleName("  "));
            Assert.Null(NamingService.DefinitionNameFromRuntimeName("pond_fish"));
        }

        [Fact]
        public void UIDsForSingleAndMultipleKeys()
        {
            var context = new RuntimeContext();
            var strings = context.RuntimeStringManager;
            var uids = context.RuntimeUIDManager;
            int north = strings.GetStringIndex("North"), adults = strings.GetStringIndex("Adults");

            // A single key's UID is its string index, and its name is that string. UID 0 has no
            // name.
            Assert.Equal((uint)north, uids.FindUID(north));
            Assert.Equal("North", uids.UIDName((uint)north));
            Assert.Null(uids.UIDName(0));

            // Two keys get a UID from the multi-key range. Asking again returns the same UID, but
            // the reversed order is a different key.
            var pair = uids.FindUID(north, adults);
            Assert.True(pair >= UIDManager.MULTIKEY_START);
            Assert.Equal(pair, uids.FindUID(north, adults));
            Assert.NotEqual(pair, uids.FindUID(adults, north));
            // The name joins the key strings with a comma, and GetUID turns either form back into
            // its UID.
            Assert.Equal("North,Adults", uids.UIDName(pair));
            Assert.Equal(pair, uids.GetUID("North,Adults"));
            Assert.Equal((uint)north, uids.GetUID("North"));
        }

        [Fact]
        public void EntityKeysAreEqualByValue()
        {
            // Keys with the same Name and UId are equal and hash alike, and a different UId makes
            // them unequal.
            var key = new EntityKey { Name = "A", UId = 3 };

            Assert.Equal(key, new EntityKey { Name = "A", UId = 3 });
            Assert.Equal(key.GetHashCode(), new EntityKey { Name = "A", UId = 3 }.GetHashCode());
            Assert.NotEqual(key, new EntityKey { Name = "A", UId = 4 });
        }

        [Fact]
        public void EntityExistsFindsMembersByStringAndNumericKeys()
        {
            var model = CellModel.New();
            var strings = model.MyStringManager;
            // Cells with one to four keys, each extending the previous one.
            model.NewCell("North");
            model.NewCell("North", "Adults");
            model.NewCell("North", "Adults", "Fish");
            model.NewCell("North", "Adults", "Fish", "Pond");
            double n = strings.GetStringIndex("North"), a = strings.GetStringIndex("Adults"),
                f = strings.GetStringIndex("Fish"), p = strings.GetStringIndex("Pond");
            var cells = model.Cells;

            // Only a cell whose keys equal the arguments, in order, is found. A reordered or
            // altered key finds nothing.
            Assert.True(CustomFunctions.EntityExists(cells, "North"));
            Assert.True(CustomFunctions.EntityExists(cells, "North", "Adults"));
            Assert.True(CustomFunctions.EntityExists(cells, "North", "Adults", "Fish"));
            Assert.True(CustomFunctions.EntityExists(cells, "North", "Adults", "Fish", "Pond"));
            Assert.False(CustomFunctions.EntityExists(cells, "South"));
            Assert.False(CustomFunctions.EntityExists(cells, "Adults", "North"));
            Assert.False(CustomFunctions.EntityExists(cells, "North", "Adults", "Pond"));
            Assert.False(CustomFunctions.EntityExists(cells, "North", "Adults", "Fish", "Lake"));

            // The numeric overloads take string indexes as doubles and give the same answers.
            Assert.True(CustomFunctions.EntityExists(cells, n));
            Assert.True(CustomFunctions.EntityExists(cells, n, a));
            Assert.True(CustomFunctions.EntityExists(cells, n, a, f));
            Assert.True(CustomFunctions.EntityExists(cells, n, a, f, p));
            Assert.False(CustomFunctions.EntityExists(cells, a));
            Assert.False(CustomFunctions.EntityExists(cells, a, n));
            Assert.False(CustomFunctions.EntityExists(cells, n, a, p));
            Assert.False(CustomFunctions.EntityExists(cells, n, a, p, f));
        }

        [Fact]
        public void AddNewNamesRenamesAndRefuses()
        {
            var task = new ConsoleTask();
            var model = CellModel.New(task);
            var tanks = model.Tanks;

            var unnamed = new Tank(model, "");
            // An entity with an empty name, added with UID 0, gets a generated name, Tank_0001.
            Assert.True(tanks.AddNew(0, unnamed));
            Assert.Equal("Tank_0001", unnamed.Name);

            var first = new Tank(model, "A");
            var second = new Tank(model, "A");
            var uidA = (uint)model.MyStringManager.GetStringIndex("A");
            Assert.True(tanks.AddNew(uidA, first));
            // Adding a second entity under an existing name succeeds, gives it a numbered suffix
            // and clears the safe-arrays flag.
            model.RTModel_MainArraysAreSafe = true;
            Assert.True(tanks.AddNew(uidA, second));
            Assert.False(model.RTModel_MainArraysAreSafe);
            Assert.Equal("A", first.Name);
            Assert.Equal("A_0002", second.Name);

            model.NewCell("North", "Adults");
            // A second cell with the same keys is created inactive and reported to the task as a
            // duplicate.
            var duplicate = model.NewCell("North", "Adults");
            Assert.False(duplicate.IsActive);
            Assert.Contains(task.Reported, r => r.EndsWith("Duplicate Entity Create for type Cell Key = North,Adults"));

            // Lookup by name finds the first A, and the renamed one is found by its UID. The count
            // of 3 covers the unnamed tank and both A tanks.
            Assert.Same(first, tanks.GetEntity("A"));
            Assert.Same(second, tanks.GetEntity(second.EntityUID));
            Assert.Null(tanks.GetEntity("Nobody"));
            Assert.Equal(3, tanks.GetCount());
        }
    }
}
