/*
 * Design-time student and group picker. The constructor generates 30 random dummy students from
 * built-in name lists and binds them through a DynamicData source list to the collection the view
 * reads. ToNameCase turns the upper-case name entries into title case, and each student gets a
 * random handicap and handedness. Branding and information flags are fixed and the lookups return
 * null. Events are either never raised or, when explicitly implemented, discard their handlers.
 * Dispose ends the binding subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DynamicData;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public class SelectStudentGroupDesignVM : ISelectStudentVM
    {
        /// <summary>
        /// Receives the bound items through Bind's out parameter. No sort operator is applied, so
        /// items keep the order in which they were added.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsAndGroups;
        /// <summary>
        /// Keeps _sortedStudentsAndGroups in step with the source list. Disposing it stops the
        /// updates.
        /// </summary>
        private readonly IDisposable _sub;
        /// <summary>
        /// A single static generator is shared by all instances, so each new instance continues the
        /// same sequence instead of seeding its own.
        /// </summary>
        static readonly Random Rand = new Random();

        public SelectStudentGroupDesignVM()
        {
            var source = new SourceList<IStudentOrGroupVM>();
            // All thirty students are added before Connect, so the first change set delivered to
            // Bind already contains them.
            for (var i = 0; i < 30; i++)
            {
                source.Add(CreateDummyStudent());
            }
            // Bind fills the read-only collection as change sets arrive. Subscribe is what starts
            // the pipeline, and without it the collection would stay empty.
            _sub = source.Connect()
                .Bind(out _sortedStudentsAndGroups)
                .Subscribe();
            // These get-only properties can only be assigned here. They make the view show ski
            // jump branding and hide generic branding.
            ShowSkiJumpBranding = true;
            ShowGenericBranding = false;
        }

        public IStudentOrGroupVM SelectedItem { get; set; }

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups
        {
            get { return _sortedStudentsAndGroups; }
        }

        public ICommand NewStudentCommand { get; private set; }

        public ICommand DeleteStudentCommand { get; set; } 

        /// <summary>
        /// Returns null for any id, so none of the generated entries can be looked up by id.
        /// </summary>
        public IStudentOrGroupVM GetStudentVm(int studentId)
        {
            return null;
        }

        public IStudentOrGroupVM GetGroupVm(int groupId)
        {
            return null;
        }

        public string SearchText { get; set; }
        public ICommand StartSessionCommand { get; private set; }
        public ICommand EditStudentCommand { get; private set; }
        public ICommand MenuKeyDownCommand { get; set; }

        public List<ISportDescriptionVM> Sports { get; private set; }
        public ISportDescriptionVM SelectedSport { get; set; }

        /// <summary>
        /// These are always true, so the view shows handicap, handedness and ski jump details.
        /// </summary>
        public bool ShowHandicapInformation => true;
        public bool ShowHandednessInformation => true;
        public bool ShowSkiJumpInformation => true;
        public event Action StudentOrGroupDeleted;
        public bool ShowSportSelector { get; set; }
        public event Action SelectedItemChanged;

        public bool ShowSkiJumpBranding { get; }
        public bool ShowGenericBranding { get; }
        /// <summary>
        /// The initializer runs before the constructor body, so the selector is enabled from the
        /// start.
        /// </summary>
        public bool SportSelectorIsEnabled { get; } = true;

        /// <summary>
        /// An explicit implementation with empty accessors means handlers added through
        /// ISelectStudentVM are dropped and never called. The public parameterless
        /// SelectedItemChanged is a separate event that is also never raised.
        /// </summary>
        event Action<IStudentOrGroupVM> ISelectStudentVM.SelectedItemChanged
        {
            add { }
            remove { }
        }

        public ICommand CreateNewStudentOrGroupCommand { get; set; }

        public ICommand NewGroupCommand { get; set; }

        public StudentOrGroupSortSettings SelectedSorting { get; set; }
        public List<StudentOrGroupSortSettings> SortOptions { get; set; }

        /// <summary>
        /// This explicit implementation only compiles because ISelectStudentVM inherits
        /// IChooseNewStudentOrGroupVM. Subscribing through that interface does nothing. The public
        /// event below, with an ISelectStudentVM argument, is declared but never raised.
        /// </summary>
        event Action<IChooseNewStudentOrGroupVM> IChooseNewStudentOrGroupVM.ShowChooseNewStudentOrGroupDialogEvent
        {
            add { }
            remove { }
        }
        public event Action<ISelectStudentVM> ShowChooseNewStudentOrGroupDialogEvent;

        public event Action<IStudentDialogVM> ShowEditStudentDialogEvent;

        public event Action<IGroupDialogVM> ShowEditStudentGroupDialogEvent;

        public event Action<IStudentDialogVM> ShowNewStudentDialogEvent;

        public event Action<IGroupDialogVM> ShowNewStudentGroupDialogEvent;

        /// <summary>
        /// NextDouble returns a value in [0, 1), so the result is true about half the time.
        /// </summary>
        private static bool RandomBool()
        {
            return Rand.NextDouble() > 0.5;
        }

        #region DummyData
        private static IStudentOrGroupVM CreateDummyStudent()
        {
            // Each picked entry is upper case, and ToNameCase converts it; for example, "AARON"
            // becomes "Aaron".
            var first = ToNameCase(FirstNamesMale[Rand.Next(FirstNamesMale.Length - 1)]);
            var last = ToNameCase(LastNamesMale[Rand.Next(LastNamesMale.Length - 1)]);
            // Handicap text joins an integer part from Rand.Next(0, 36), which is 0 to 35, with
            // one digit after the point; for example, draws of 12 and 4 give "12.4".
            var hdc = $"{Rand.Next(0, 36)}.{Rand.Next(0, 9)}";
            // The handedness text is one of two fixed phrases, chosen by RandomBool.
            var handedness = RandomBool() ? "Right handed" : "Left handed";
            // Passes the full name, the handedness text, the handicap, a fixed email, and a short
            // form built from the first name's initial and the surname; for example, Aaron Hansen
            // gives "A. Hansen".
            return new StudentOrGroupDesignVM($"{first} {last}", handedness, hdc, "test@email.com", $"{first.First()}. {last}");
        }

        /// <summary>
        /// Upper-case source names for CreateDummyStudent. Each pick goes through ToNameCase before
        /// use.
        /// </summary>
        public static readonly string[] FirstNamesMale = { "AARON", "ABDIRAHMAN", "ABDUL", "ABDULLAH", "ABDULLAHI", "ABEL", "ADAM", "ADRIAN", "AHMAD", "AHMED", "AILO", "AKSEL", "ALAN", "ALBERT", "ALBIN", "ALEKSANDER", "ALEX", "ALEXANDER", "ALF", "ALFRED", "ALI", "ALVIN", "AMANDUS", "AMIR", "AMUND", "ANAS", "ANDERS", "ANDRE", "ANDREAS", "ANTHONY", "ANTON", "ANTONIO", "ARE", "ARI", "ARIAN", "ARILD", "ARIN", "ARMAN", "ARN", "ARNE", "ARNT", "ARON", "ARTHUR", "ARVID", "ARYAN", "ASBJØRN", "ASGEIR", "ASK", "ASKIL", "ASLAK", "ATLE", "AUDUN", "AUGUST", "AXEL", "BALDER", "BASTIAN", "BEN", "BENDIK", "BENJAMIN", "BERNHARD", "BERNT", "BILAL", "BIRGER", "BIRK", "BJARNE", "BJØRN", "BJØRNAR", "BO", "BRAGE", "BREDE", "BRIAN", "BROR", "BRYNJAR", "BØRGE", "BÅRD", "CARL", "CASPER", "CATO", "CHRIS", "CHRISTER", "CHRISTIAN", "CHRISTOFFER", "CHRISTOPHER", "COLIN", "CONRAD", "CORNELIUS", "DAG", "DAN", "DANI", "DANIAL", "DANIEL", "DAVID", "DENIS", "DENNIS", "DIDRIK", "DOMINIC", "EDVARD", "EDVIN", "EDWARD", "EGIL", "EINAR", "EIRIK", "EIVIND", "ELDAR", "ELIAS", "ELLIOT", "EMANUEL", "EMIL", "EMILIAN", "EMRE", "EMRIK", "ENDRE", "ERIC", "ERIK", "ERLAND", "ERLEND", "ERLING", "ESKIL", "ESKILD", "ESPEN", "EVEN", "FABIAN", "FALK", "FELIX", "FERDINAND", "FILIP", "FILLIP", "FINN", "FRANK", "FREDERIK", "FREDRICK", "FREDRIK", "FRODE", "GABRIEL", "GARD", "GAUTE", "GEIR", "GEORG", "GJERMUND", "GLENN", "GUNNAR", "GUSTAV", "GØRAN", "HAAKON", "HALLVARD", "HALVARD", "HALVOR", "HAMZA", "HANS", "HARALD", "HARIS", "HASSAN", "HAUK", "HEINE", "HELGE", "HENNING", "HENRIK", "HENRY", "HERMAN", "HERMANN", "HUGO", "HUSSEIN", "HÅKON", "HÅVAR", "HÅVARD", "IAN", "IBRAHIM", "IDAR", "ILYAS", "IMRE", "INGE", "ISAAC", "ISAC", "ISAK", "ISMAIL", "IVAN", "IVAR", "IVER", "JACK", "JACOB", "JAKOB", "JAKUB", "JAMES", "JAN", "JARAND", "JARDAR", "JARL", "JARLE", "JASPER", "JENS", "JEPPE", "JESPER", "JIM", "JIMMY", "JO", "JOACHIM", "JOACIM", "JOAKIM", "JOAR", "JOEL", "JOHAN", "JOHANN", "JOHANNES", "JOHN", "JOHNNY", "JON", "JONAH", "JONAS", "JONATAN", "JONATHAN", "JONE", "JOSEF", "JOSHUA", "JOSTEIN", "JULIAN", "JULIUS", "JUSTIN", "JØRAN", "JØRGEN", "JØRN", "KAI", "KARL", "KARSTEN", "KASPAR", "KASPER", "KEN", "KENNETH", "KENT", "KEVIN", "KHALID", "KIM", "KJARTAN", "KJELL", "KJETIL", "KNUT", "KONRAD", "KORNELIUS", "KRISTER", "KRISTIAN", "KRISTOFFER", "KYRRE", "LARS", "LASSE", "LAURITS", "LAURITZ", "LAVRANS", "LEANDER", "LEIF", "LEO", "LEON", "LEONARD", "LEVI", "LIAM", "LIBAN", "LINUS", "LOKE", "LOUIS", "LUCA", "LUCAS", "LUDVIG", "LUDVIK", "LUKA", "LUKAS", "MADS", "MAGNAR", "MAGNE", "MAGNUS", "MAHAD", "MARCO", "MARCUS", "MARIUS", "MARK", "MARKUS", "MARTIN", "MARTINIUS", "MARTINUS", "MATHEO", "MATHEUS", "MATHIAS", "MATIAS", "MATS", "MATTEO", "MATTEUS", "MATTIAS", "MATTIS", "MAX", "MAXIMILIAN", "MELVIN", "MICHAEL", "MIKA", "MIKAEL", "MIKAIL", "MIKAL", "MIKKEL", "MILAN", "MOHAMED", "MOHAMMAD", "MOHAMMED", "MONS", "MORGAN", "MORTEN", "MUHAMMAD", "MUHAMMED", "MUSTAFA", "NATANIEL", "NATHANIEL", "NICHOLAS", "NICKLAS", "NICLAS", "NICOLAI", "NICOLAS", "NICOLAY", "NIKLAS", "NIKOLAI", "NIKOLAS", "NIKOLAY", "NILS", "NJÅL", "NOA", "NOAH", "ODD", "ODIN", "OLA", "OLAF", "OLAI", "OLAV", "OLE", "OLE_MARTIN", "OLIVER", "OLVE", "OMAR", "OSCAR", "OSKAR", "OTTO", "OVE", "PATRICK", "PATRIK", "PAUL", "PEDER", "PELLE", "PER", "PETER", "PETTER", "PHILIP", "PHILLIP", "PREBEN", "PÅL", "RAGNAR", "RASMUS", "RAVN", "RAYAN", "RAYMOND", "REIDAR", "REMI", "REMY", "RENE", "RICHARD", "RIKARD", "ROBERT", "ROBIN", "ROGER", "ROLF", "RONNY", "ROY", "RUBEN", "RUNAR", "RUNE", "SAID", "SAM", "SAMUEL", "SANDER", "SCOTT", "SEAN", "SEBASTIAN", "SEVERIN", "SHAWN", "SIGBJØRN", "SIGMUND", "SIGURD", "SIGVE", "SILAS", "SIMEN", "SIMON", "SINDRE", "SIVERT", "SJUR", "SNORRE", "SONDRE", "STEFAN", "STEFFEN", "STEIN", "STEINAR", "STEN", "STEVEN", "STIAN", "STIG", "STORM", "STÅLE", "SVEIN", "SVEINUNG", "SVEN", "SVERRE", "SYED", "SYVER", "SØLVE", "TAGE", "TARALD", "TARJEI", "TEO", "TEODOR", "TERJE", "THEO", "THEODOR", "THOMAS", "THOR", "TIM", "TINIUS", "TOBIAS", "TOM", "TOMAS", "TOMMY", "TONY", "TOR", "TORBEN", "TORBJØRN", "TORD", "TORE", "TORGEIR", "TORJE", "TORJUS", "TORKEL", "TORMOD", "TORSTEIN", "TRISTAN", "TROND", "TROY", "TRULS", "TRYGVE", "TRYM", "ULRIK", "VEBJØRN", "VEGAR", "VEGARD", "VEMUND", "VETLE", "VICTOR", "VIDAR", "VIKTOR", "VILJAR", "VINCENT", "WILHELM", "WILLIAM", "YNGVE", "YUSUF", "ØIVIND", "ØRJAN", "ØYSTEIN", "ØYVIND", "ÅDNE", "ÅSMUND", "ZAKARIA", "ZANDER" };
        /// <summary>
        /// These surnames are already in title case. ToNameCase still runs on them, and lowering
        /// then title-casing gives them back as written.
        /// </summary>
        public static readonly string[] LastNamesMale = {
            "Hansen", "Johansen", "Olsen", "Larsen", "Andersen", "Nilsen", "Pedersen", "Kristiansen", "Jensen", "Karlsen", "Johnsen",
            "Pettersen", "Eriksen", "Berg", "Haugen", "Hagen", "Johannessen", "Andreassen", "Jacobsen", "Halvorsen", "Jørgensen", "Dahl",
            "Henriksen", "Lund", "Sørensen", "Jakobsen", "Gundersen", "Moen", "Iversen", "Svendsen", "Strand", "Solberg", "Martinsen", "Knutsen", "Paulsen",
            "Eide", "Bakken", "Kristoffersen", "Mathisen", "Lie", "Rasmussen", "Amundsen", "Kristensen", "Lunde", "Bakke", "Fredriksen", "Berge", "Moe", "Nygård", "Solheim", "Andresen", "Lien", "Knudsen", "Holm", "Christensen", "Hauge", "Nielsen", "Evensen", "Hanssen", "Sæther", "Aas", "Nguyen", "Myhre", "Thomassen", "Simonsen", "Haugland", "Berntsen", "Sivertsen", "Danielsen", "Arnesen", "Næss", "Rønning", "Antonsen", "Haug", "Sandvik", "Edvardsen", "Ellingsen", "Gulbrandsen", "Thorsen", "Vik", "Ruud", "Isaksen", "Birkeland", "Strøm", "Ødegård", "Aasen", "Tangen", "Jenssen", "Eliassen", "Mikkelsen", "Bøe", "Aune", "Myklebust", "Helland", "Abrahamsen", "Brekke", "Tveit", "Christiansen", "Engen", "Madsen"
        };

        /// <summary>
        /// Normalizes a name for display: it lower-cases and trims the text, collapses inner runs
        /// of spaces to one, and then title-cases it with the current thread culture.
        /// </summary>
        private static string ToNameCase(string name)
        {
            // Lowering first matters because TextInfo.ToTitleCase leaves words that are entirely
            // upper case unchanged, treating them as acronyms. Without this step every first name
            // would stay in capitals.
            string result = name.ToLower().Trim();

            // One Replace pass turns three spaces into two, so the loop repeats until no double
            // space remains; for example, four spaces become two, then one.
            while (result.IndexOf("  ", StringComparison.Ordinal) != -1)
            {
                result = result.Replace("  ", " ");
            }

            // Casing rules come from the current culture, so the output can differ between
            // machines. The second ToLower has no effect on a string that is already lower case.
            return System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(result.ToLower());
        }
        #endregion

        /// <summary>
        /// Ends the binding subscription, so the collection stops tracking the source list.
        /// </summary>
        public void Dispose()
        {
            _sub?.Dispose();
        }
    }
}
