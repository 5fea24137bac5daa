/*
 * Fills a student-and-group list with thirty randomly named entries so a selection view has data
 * at design time, and exposes them through a view sorted by name. The constructor calls
 * CreateDummyGolfer once per entry. Each call picks a first and a last name from the two static
 * arrays using the shared generator R, normalizes both with ToNameCase, and sets two flags from
 * RandomBool. Both generators are static, so every instance in a process draws from the same
 * sequences, and the list changes from one instance to the next. Because R is seeded from the
 * clock, the list usually changes between runs too. The commands, SearchText and SelectedItem are
 * plain properties this class never assigns.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.ViewModel.Interfaces.DesignTime 
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Data;

    /// <summary>
    /// Implements ISelectStudentVM as data only. The coupling-warning suppression covers the many
    /// WPF and model types that the file references.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Design Time")]
    public class SelectStudentGroupDesignVM : ISelectStudentVM
    {
        #region Fields
        #region Private

        #region Constants

        /// <summary>
        /// Used only by RandomBool. It is built with the parameterless constructor, so the runtime
        /// chooses its seed and the flag sequence cannot be replayed.
        /// </summary>
        private static readonly Random RandomSeed = new Random();
        /// <summary>
        /// Used only for the name picks in CreateDummyGolfer. DateTime.Now.Ticks is a 64-bit count,
        /// and in an unchecked context the cast to int keeps only its low 32 bits, which can be
        /// negative. Random accepts that as a seed, but two instances built in the same tick would
        /// produce identical name sequences.
        /// </summary>
        private static readonly Random R = new Random((int)DateTime.Now.Ticks);
        /// <summary>
        /// Upper-case first names that CreateDummyGolfer draws from. ToNameCase lowers and
        /// title-cases each pick, so spelling here matters only up to letter case and extra spaces.
        /// Letters such as Ø and Å are lowered and capitalized by the current culture's rules. The
        /// array is public and static, so other code can read the same pool. Entries must not be
        /// null, because ToNameCase calls ToLower on them.
        /// </summary>
        public static readonly string[] FirstNamesMale =
        {
                                                                "AARON", "ABDIRAHMAN", "ABDUL", "ABDULLAH", 
                                                                "ABDULLAHI", "ABEL", "ADAM", "ADRIAN", "AHMAD", 
                                                                "AHMED", "AILO", "AKSEL", "ALAN", "ALBERT", 
                                                                "ALBIN", "ALEKSANDER", "ALEX", "ALEXANDER", "ALF", 
                                                                "ALFRED", "ALI", "ALVIN", "AMANDUS", "AMIR", 
                                                                "AMUND", "ANAS", "ANDERS", "ANDRE", "ANDREAS", 
                                                                "ANTHONY", "ANTON", "ANTONIO", "ARE", "ARI", 
                                                                "ARIAN", "ARILD", "ARIN", "ARMAN", "ARN", 
                                                                "ARNE", "ARNT", "ARON", "ARTHUR", "ARVID", 
                                                                "ARYAN", "ASBJØRN", "ASGEIR", "ASK", "ASKIL", 
                                                                "ASLAK", "ATLE", "AUDUN", "AUGUST", "AXEL", 
                                                                "BALDER", "BASTIAN", "BEN", "BENDIK", 
                                                                "BENJAMIN", "BERNHARD", "BERNT", "BILAL", 
                                                                "BIRGER", "BIRK", "BJARNE", "BJØRN", "BJØRNAR", 
                                                                "BO", "BRAGE", "BREDE", "BRIAN", "BROR", 
                                                                "BRYNJAR", "BØRGE", "BÅRD", "CARL", "CASPER", 
                                                                "CATO", "CHRIS", "CHRISTER", "CHRISTIAN", 
                                                                "CHRISTOFFER", "CHRISTOPHER", "COLIN", 
                                                                "CONRAD", "CORNELIUS", "DAG", "DAN", "DANI", 
                                                                "DANIAL", "DANIEL", "DAVID", "DENIS", "DENNIS", 
                                                                "DIDRIK", "DOMINIC", "EDVARD", "EDVIN", "EDWARD", 
                                                                "EGIL", "EINAR", "EIRIK", "EIVIND", "ELDAR", 
                                                                "ELIAS", "ELLIOT", "EMANUEL", "EMIL", "EMILIAN", 
                                                                "EMRE", "EMRIK", "ENDRE", "ERIC", "ERIK", 
                                                                "ERLAND", "ERLEND", "ERLING", "ESKIL", "ESKILD", 
                                                                "ESPEN", "EVEN", "FABIAN", "FALK", "FELIX", 
                                                                "FERDINAND", "FILIP", "FILLIP", "FINN", "FRANK", 
                                                                "FREDERIK", "FREDRICK", "FREDRIK", "FRODE", 
                                                                "GABRIEL", "GARD", "GAUTE", "GEIR", "GEORG", 
                                                                "GJERMUND", "GLENN", "GUNNAR", "GUSTAV", "GØRAN", 
                                                                "HAAKON", "HALLVARD", "HALVARD", "HALVOR", "HAMZA", 
                                                                "HANS", "HARALD", "HARIS", "HASSAN", "HAUK", 
                                                                "HEINE", "HELGE", "HENNING", "HENRIK", "HENRY", 
                                                                "HERMAN", "HERMANN", "HUGO", "HUSSEIN", "HÅKON", 
                                                                "HÅVAR", "HÅVARD", "IAN", "IBRAHIM", "IDAR", 
                                                                "ILYAS", "IMRE", "INGE", "ISAAC", "ISAC", 
                                                                "ISAK", "ISMAIL", "IVAN", "IVAR", "IVER", 
                                                                "JACK", "JACOB", "JAKOB", "JAKUB", "JAMES", 
                                                                "JAN", "JARAND", "JARDAR", "JARL", "JARLE", 
                                                                "JASPER", "JENS", "JEPPE", "JESPER", "JIM", 
                                                                "JIMMY", "JO", "JOACHIM", "JOACIM", "JOAKIM", 
                                                                "JOAR", "JOEL", "JOHAN", "JOHANN", "JOHANNES", 
                                                                "JOHN", "JOHNNY", "JON", "JONAH", "JONAS", 
                                                                "JONATAN", "JONATHAN", "JONE", "JOSEF", "JOSHUA", 
                                                                "JOSTEIN", "JULIAN", "JULIUS", "JUSTIN", 
                                                                "JØRAN", "JØRGEN", "JØRN", "KAI", "KARL", 
                                                                "KARSTEN", "KASPAR", "KASPER", "KEN", "KENNETH", 
                                                                "KENT", "KEVIN", "KHALID", "KIM", "KJARTAN", 
                                                                "KJELL", "KJETIL", "KNUT", "KONRAD", "KORNELIUS", 
                                                                "KRISTER", "KRISTIAN", "KRISTOFFER", "KYRRE", 
                                                                "LARS", "LASSE", "LAURITS", "LAURITZ", "LAVRANS", 
                                                                "LEANDER", "LEIF", "LEO", "LEON", "LEONARD", 
                                                                "LEVI", "LIAM", "LIBAN", "LINUS", "LOKE", 
                                                                "LOUIS", "LUCA", "LUCAS", "LUDVIG", "LUDVIK", 
                                                                "LUKA", "LUKAS", "MADS", "MAGNAR", "MAGNE", 
                                                                "MAGNUS", "MAHAD", "MARCO", "MARCUS", "MARIUS", 
                                                                "MARK", "MARKUS", "MARTIN", "MARTINIUS", 
                                                                "MARTINUS", "MATHEO", "MATHEUS", "MATHIAS", 
                                                                "MATIAS", "MATS", "MATTEO", "MATTEUS", "MATTIAS", 
                                                                "MATTIS", "MAX", "MAXIMILIAN", "MELVIN", "MICHAEL", 
                                                                "MIKA", "MIKAEL", "MIKAIL", "MIKAL", "MIKKEL", 
                                                                "MILAN", "MOHAMED", "MOHAMMAD", "MOHAMMED", "MONS", 
                                                                "MORGAN", "MORTEN", "MUHAMMAD", "MUHAMMED", "MUSTAFA", 
                                                                "NATANIEL", "NATHANIEL", "NICHOLAS", "NICKLAS", 
                                                                "NICLAS", "NICOLAI", "NICOLAS", "NICOLAY", "NIKLAS", 
                                                                "NIKOLAI", "NIKOLAS", "NIKOLAY", "NILS", "NJÅL", 
                                                                "NOA", "NOAH", "ODD", "ODIN", "OLA", "OLAF", 
                                                                "OLAI", "OLAV", "OLE", "OLE_MARTIN", "OLIVER", 
                                                                "OLVE", "OMAR", "OSCAR", "OSKAR", "OTTO", "OVE", 
                                                                "PATRICK", "PATRIK", "PAUL", "PEDER", "PELLE", 
                                                                "PER", "PETER", "PETTER", "PHILIP", "PHILLIP", 
                                                                "PREBEN", "PÅL", "RAGNAR", "RASMUS", "RAVN", 
                                                                "RAYAN", "RAYMOND", "REIDAR", "REMI", "REMY", 
                                                                "RENE", "RICHARD", "RIKARD", "ROBERT", "ROBIN", 
                                                                "ROGER", "ROLF", "RONNY", "ROY", "RUBEN", 
                                                                "RUNAR", "RUNE", "SAID", "SAM", "SAMUEL", 
                                                                "SANDER", "SCOTT", "SEAN", "SEBASTIAN", "SEVERIN", 
                                                                "SHAWN", "SIGBJØRN", "SIGMUND", "SIGURD", 
                                                                "SIGVE", "SILAS", "SIMEN", "SIMON", "SINDRE", 
                                                                "SIVERT", "SJUR", "SNORRE", "SONDRE", "STEFAN", 
                                                                "STEFFEN", "STEIN", "STEINAR", "STEN", "STEVEN", 
                                                                "STIAN", "STIG", "STORM", "STÅLE", "SVEIN", 
                                                                "SVEINUNG", "SVEN", "SVERRE", "SYED", "SYVER", 
                                                                "SØLVE", "TAGE", "TARALD", "TARJEI", "TEO", 
                                                                "TEODOR", "TERJE", "THEO", "THEODOR", "THOMAS", 
                                                                "THOR", "TIM", "TINIUS", "TOBIAS", "TOM", 
                                                                "TOMAS", "TOMMY", "TONY", "TOR", "TORBEN", 
                                                                "TORBJØRN", "TORD", "TORE", "TORGEIR", "TORJE", 
                                                                "TORJUS", "TORKEL", "TORMOD", "TORSTEIN", 
                                                                "TRISTAN", "TROND", "TROY", "TRULS", "TRYGVE", 
                                                                "TRYM", "ULRIK", "VEBJØRN", "VEGAR", "VEGARD", 
                                                                "VEMUND", "VETLE", "VICTOR", "VIDAR", "VIKTOR", 
                                                                "VILJAR", "VINCENT", "WILHELM", "WILLIAM", 
                                                                "YNGVE", "YUSUF", "ØIVIND", "ØRJAN", "ØYSTEIN", 
                                                                "ØYVIND", "ÅDNE", "ÅSMUND", "ZAKARIA", "ZANDER"
                                                            };
        /// <summary>
        /// Surnames paired with a first name in CreateDummyGolfer. They are already in mixed case,
        /// but ToNameCase still runs over them, so an entry containing a space would be capitalized
        /// word by word and an odd internal capital would be lowered.
        /// </summary>
        public static readonly string[] LastNamesMale =
        {
                                                                "Hansen", "Johansen", "Olsen", "Larsen", "Andersen", 
                                                                "Nilsen", "Pedersen", "Kristiansen", "Jensen", 
                                                                "Karlsen", "Johnsen", "Pettersen", "Eriksen", 
                                                                "Berg", "Haugen", "Hagen", "Johannessen", 
                                                                "Andreassen", "Jacobsen", "Halvorsen", 
                                                                "Jørgensen", "Dahl", "Henriksen", "Lund", 
                                                                "Sørensen", "Jakobsen", "Gundersen", "Moen", 
                                                                "Iversen", "Svendsen", "Strand", "Solberg", 
                                                                "Martinsen", "Knutsen", "Paulsen", "Eide", 
                                                                "Bakken", "Kristoffersen", "Mathisen", "Lie", 
                                                                "Rasmussen", "Amundsen", "Kristensen", "Lunde", 
                                                                "Bakke", "Fredriksen", "Berge", "Moe", "Nygård", 
                                                                "Solheim", "Andresen", "Lien", "Knudsen", 
                                                                "Holm", "Christensen", "Hauge", "Nielsen", 
                                                                "Evensen", "Hanssen", "Sæther", "Aas", "Nguyen", 
                                                                "Myhre", "Thomassen", "Simonsen", "Haugland", 
                                                                "Berntsen", "Sivertsen", "Danielsen", "Arnesen", 
                                                                "Næss", "Rønning", "Antonsen", "Haug", "Sandvik", 
                                                                "Edvardsen", "Ellingsen", "Gulbrandsen", "Thorsen", 
                                                                "Vik", "Ruud", "Isaksen", "Birkeland", "Strøm", 
                                                                "Ødegård", "Aasen", "Tangen", "Jenssen", "Eliassen", 
                                                                "Mikkelsen", "Bøe", "Aune", "Myklebust", "Helland",
                                                                "Abrahamsen", "Brekke", "Tveit", "Christiansen", 
                                                                "Engen", "Madsen"
                                                            };

        #endregion

        #endregion

        #region Protected

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Builds all thirty entries before creating the sorted view, so the view starts with every
        /// entry. StudentsAndGroups is an ObservableCollection, so entries added or removed later
        /// also reach the view and any bound control.
        /// </summary>
        public SelectStudentGroupDesignVM()
        {
            StudentsAndGroups = new ObservableCollection<IStudentGroupVM>();
            // Thirty is a fixed sample size. Each pass makes an independent random entry, so
            // duplicate names are possible and nothing removes them.
            for (int i = 0; i < 30; i++)
            {
                StudentsAndGroups.Add(CreateDummyGolfer());
            }
            
            SortedStudentsAndGroups = new System.Windows.Data.CollectionView(StudentsAndGroups);
            // GetDefaultView returns the view WPF shares for this collection. The sort added below
            // therefore also applies to any control bound straight to StudentsAndGroups, while the
            // collection's own order stays the insertion order.
            SortedStudentsAndGroups = System.Windows.Data.CollectionViewSource.GetDefaultView(StudentsAndGroups);

            // The "Name" string is resolved against each item at run time, not by the compiler, so
            // renaming the Name property on the entry types silently detaches the sort. With a
            // working key, entries added as "B X" then "A Y" are listed as "A Y", "B X".
            SortDescription newSortDescription = new SortDescription("Name", ListSortDirection.Ascending);
            SortedStudentsAndGroups.SortDescriptions.Add(newSortDescription);

        }

        #endregion

        #region Properties
        #region Public

        /// <summary>
        /// The setter is private and is called only in the constructor, so this stays the same
        /// instance the sorted view was built on, though its contents can change.
        /// </summary>
        public ObservableCollection<IStudentGroupVM> StudentsAndGroups
        {
            get; 
            private set;
        }

        /// <summary>
        /// Not set anywhere in this class; it is null until a binding or caller assigns it.
        /// </summary>
        public IStudentGroupVM SelectedItem { get; set; }
        /// <summary>
        /// Holds the default view set up in the constructor, sorted by Name in ascending order.
        /// </summary>
        public ICollectionView SortedStudentsAndGroups { get; private set; }
        
        #region Commands

        /// <summary>
        /// Like NewGolferCommand, DeleteGolferCommand, StartSessionCommand and EditGolferCommand
        /// are never assigned here. They stay null, so a bound button has no command to run.
        /// </summary>
        public ICommand NewGolferCommand
        {
            get;
            private set;
        }

        public ICommand DeleteGolferCommand
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// A plain auto-property: no code in this class reads it, so setting it does not filter the
        /// list or the view.
        /// </summary>
        public string SearchText
        {
            get;
            set;
        }

        public ICommand StartSessionCommand { get; private set; }
        public ICommand EditGolferCommand { get; private set; }
        /// <summary>
        /// Unlike the other commands, this one has a public setter, so outside code can supply it.
        /// This class leaves it null.
        /// </summary>
        public ICommand MenuKeyDownCommand { get; set; }

        #endregion
        #endregion

        #region Methods
        #region Non-Public

        /// <summary>
        /// NextDouble returns a value in [0, 1), so only values above 0.5 give true. For example,
        /// 0.73 gives true, while 0.5 and 0.2 give false. Each outcome has roughly even odds.
        /// </summary>
        static bool RandomBool()
        {
            return RandomSeed.NextDouble() > 0.5;
        }

        /// <summary>
        /// Builds one entry named "First Last" with a fixed placeholder email and two independent
        /// random flags. It uses the shared static Random instances, which are not built for
        /// concurrent use, so calls should come from one thread at a time.
        /// </summary>
        public static StudentGroupDesignVM CreateDummyGolfer()
        {
            // Both picks go through ToNameCase, so an upper-case entry such as "FOO" comes out as
            // "Foo".
            var firstName = ToNameCase(FirstNamesMale[R.Next(FirstNamesMale.Length - 1)]);
            var lastName = ToNameCase(LastNamesMale[R.Next(LastNamesMale.Length - 1)]);

            // C# evaluates arguments left to right, so the first RandomBool result becomes isLinks
            // and the second becomes isStudent. The two are drawn separately, so all four
            // combinations can occur.
            return new StudentGroupDesignVM(String.Format("{0} {1}", firstName, lastName), "test@email.com", RandomBool(), RandomBool());
        }

        /// <summary>
        /// Normalizes a name by lowering it, trimming both ends, collapsing runs of spaces and then
        /// capitalizing each word. For example, "  FOO    BAR " becomes "foo    bar", then "foo
        /// bar" and "foo bar" after two passes of the loop, and finally "Foo Bar". Only the space
        /// character is collapsed, so tabs or other whitespace inside the name remain. A null name
        /// throws NullReferenceException at ToLower, and an empty or all-space name comes back
        /// empty.
        /// </summary>
        public static string ToNameCase(string name)
        {
            // All lower case
            var working = name.ToLower().Trim();

            // Duplicate spaces
            while (working.IndexOf("  ") != -1)
                working = working.Replace("  ", " ");

            // Upper case the first letter of each word
            CultureInfo info = Thread.CurrentThread.CurrentCulture;
            // ToLower above and ToTitleCase below both use the current thread's culture, so
            // results depend on the locale. Under a Turkish culture, for example, "I" lowers to a
            // dotless i.
            var textInfo = info.TextInfo;

            // Lowering first is required because ToTitleCase leaves words that are entirely upper
            // case unchanged, treating them as acronyms; without it, "FOO" would stay "FOO".
            return textInfo.ToTitleCase(working.ToLower());
        }

        #endregion

        #endregion
    }
}
