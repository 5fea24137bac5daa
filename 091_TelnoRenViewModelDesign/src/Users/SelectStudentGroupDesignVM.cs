/*
 * Builds a design-time student picker filled with thirty randomly named dummy students, plus the
 * dummy item type it uses. The constructor makes each student from the two static name tables and
 * one shared Random. It pushes them into a DynamicData source list and binds that list to a single
 * read-only observable collection, which the all, downloadable, students-only and groups-only
 * views return unchanged. The binding's subscription is held until Dispose releases it. Counts,
 * limits and display flags are constants, and both lookups return null. The picker never assigns
 * its commands or raises its events.
 */
using System;
using System.Collections.ObjectModel;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Users;
using ReactiveUI;
using TelnoRen.Utilities;
using System.Reactive.Linq;
using MotionCatalyst.Settings.Program;
using System.Collections.Generic;
using MelraLin.DomainModel;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design.Users
{
    public sealed class SelectStudentGroupDesignVM : ISelectStudentOrGroupVM, IDisposable
    {
        /// <summary>
        /// Filled once by Bind in the constructor and shared by every collection property below, so
        /// each view shows the same thirty items in the order they were added.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsAndGroups;
        /// <summary>
        /// Keeps the Bind pipeline alive. The source list itself is not stored, so no items can be
        /// added after construction.
        /// </summary>
        private readonly IDisposable _sub;

        /// <summary>
        /// Defaults to true through the property initializer, which runs before the constructor
        /// body.
        /// </summary>
        public bool SupportCreateGroup { get; set; } = true;

        public SelectStudentGroupDesignVM()
        {
            var srcList = new SourceList<IStudentOrGroupVM>();
            // Names are drawn at random, so the list differs between designer loads and may
            // contain repeated names.
            for (int i = 0; i < 30; i++)
            {
                srcList.Add(CreateDummyStudent());
            }
            // Connect emits the current items as a change set, and Bind applies them to a new
            // read-only collection returned through the out parameter. The empty Subscribe is what
            // starts the pipeline; without it the collection would stay empty.
            _sub = srcList.Connect().Bind(out _sortedStudentsAndGroups).Subscribe(_ => { });
            // Both branding properties are get-only, so these assignments fix ski-jump branding on
            // and generic branding off for the object's lifetime.
            ShowSkiJumpBranding = true;
            ShowGenericBranding = false;
        }

        public IStudentOrGroupVM SelectedItem { get; set; }

        public IStudentOrGroupVM SelectedGroup { get; set; }

        public IStudentOrGroupVM SelectedStudent { get; set; }

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups => _sortedStudentsAndGroups;
        /// <summary>
        /// Observable.Return emits the one collection reference and then completes, so a subscriber
        /// gets a single snapshot rather than a stream of later ones.
        /// </summary>
        public IObservable<IReadOnlyCollection<IStudentOrGroupVM>> SortedStudentsAndGroupsSnapshots =>
            Observable.Return(_sortedStudentsAndGroups);

        /// <summary>
        /// The downloadable, students-only and groups-only views all return the very same
        /// collection, so each one lists the full dummy set.
        /// </summary>
        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedDownloadableContents => _sortedStudentsAndGroups;

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudents => _sortedStudentsAndGroups;

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedGroups => _sortedStudentsAndGroups;

        public ICommand DeleteStudentGroupCommand { get; set; }

        public string SearchText { get; set; }

        public ICommand StartSessionCommand { get; private set; }

        public ICommand ChooseNewStudentOrGroupViewCommand { get; private set; }

        public ICommand EditStudentOrGroupViewCommand { get; private set; }
        /// <summary>
        /// Fixed text matching CurrentNumberOfUsers (1) over MaxUsers (5) below; none of these
        /// values ever change.
        /// </summary>
        public string CurrentUsers => "1/5";

        public bool HasMaxUsersDefined => false;

        public bool HasMaxUsersReached => false;

        public int MaxUsers => 5;

        public int CurrentNumberOfUsers => 1;

        public bool IsStudentOrGroupSelected => true;

        public ICommand NextViewCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public ICommand SaveAndOpenCommand { get; set; }

        /// <summary>
        /// This public parameterless event is separate from the interface's SelectedItemChanged,
        /// which is implemented explicitly further down; neither is raised here.
        /// </summary>
        public event Action SelectedItemChanged;

        public StudentOrGroupSortSettings SelectedSorting { get; set; }
        /// <summary>
        /// SortOptions and SelectedSorting are never assigned in this class, so both start null.
        /// </summary>
        public List<StudentOrGroupSortSettings> SortOptions { get; set; }
        public bool ShowSkiJumpBranding { get; }
        public bool ShowGenericBranding { get; }

        public bool ShowNextViewToolbar { get; set; }

        public event Action NextViewRequested;
        public event Action BackViewRequested;
        public event Action ChooseNewStudentOrGroupViewRequested;
        public event Action<CreateOrEditStudentMessage> EditStudentViewRequested;
        public event Action<CreateOrEditStudentMessage> CreateStudentViewRequested;
        public event Action<CreateOrEditGroupMessage> EditGroupViewRequested;
        public event Action<CreateOrEditGroupMessage> CreateGroupViewRequested;

        public bool ShowBack { get; set; }

        /// <summary>
        /// Ignores the id and returns null, as GetGroupVm does, so a caller gets no match for any
        /// student or group.
        /// </summary>
        public IStudentOrGroupVM GetStudentVm(int studentId)
        {
            return null;
        }

        public IStudentOrGroupVM GetGroupVm(int groupId)
        {
            return null;
        }

        /// <summary>
        /// Sports has a private setter that is never called, so it stays null; SelectedSport and
        /// SelectActivity also start null.
        /// </summary>
        public List<ISportDescriptionVM> Sports { get; private set; }

        public ISportDescriptionVM SelectedSport { get; set; }

        public ISelectActivityVM SelectActivity { get; set; }

        public bool ShowHandicapInformation => true;

        public bool ShowHandednessInformation => true;

        public bool ShowSkiJumpInformation => true;

        public bool ShowSportSelector { get; set; }

        public bool SportSelectorIsEnabled => true;

        public bool ShowImportToolbar { get; set; }

        public event Action StudentOrGroupDeleted;

        public event Action SaveRequested;

        public event Action SaveAndOpenRequested;

        /// <summary>
        /// The add and remove accessors discard the handler, so anything subscribing through
        /// ISelectStudentOrGroupVM is neither stored nor called.
        /// </summary>
        event Action<IStudentOrGroupVM> ISelectStudentOrGroupVM.SelectedItemChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// NextDouble returns a value in [0, 1), and only values above 0.5 give true, which makes
        /// this a near-even coin flip.
        /// </summary>
        private static bool RandomBool()
        {
            return Rand.NextDouble() > 0.5;
        }

        private static StudentOrGroupDesignVM CreateDummyStudent()
        {
            // Both tables pass through ToNameCase, so the all-capitals first names and the
            // capitalised last names come out in the same form.
            var firstName = ToNameCase(FirstNamesMale[Rand.Next(FirstNamesMale.Length - 1)]);
            var lastName = ToNameCase(LastNamesMale[Rand.Next(LastNamesMale.Length - 1)]);
            // Next(0, 36) gives 0 to 35 and Next(0, 9) gives 0 to 8, since each upper bound is
            // exclusive; for example, 12 and 4 produce "12.4".
            var handicap = $"{Rand.Next(0, 36)}.{Rand.Next(0, 9)}";
            var handedness = RandomBool() ? "Right handed" : "Left handed";
            // The shortened name is the first character of the cased first name plus the full last
            // name; for example, "Aksel" and "Berg" give "A. Berg".
            return new StudentOrGroupDesignVM(firstName + " " + lastName, handedness, handicap, "test@email.com", $"{firstName.First()}. {lastName}");
        }

        /// <summary>
        /// One static Random is shared by CreateDummyStudent and RandomBool, so all thirty students
        /// draw from a single sequence.
        /// </summary>
        private static readonly Random Rand = new Random();
        /// <summary>
        /// Upper-case given names, some with Nordic letters, which ToLower and ToTitleCase handle
        /// through the current culture.
        /// </summary>
        public static readonly string[] FirstNamesMale = new[] { "AARON", "ABDIRAHMAN", "ABDUL", "ABDULLAH", "ABDULLAHI", "ABEL", "ADAM", "ADRIAN", "AHMAD", "AHMED", "AILO", "AKSEL", "ALAN", "ALBERT", "ALBIN", "ALEKSANDER", "ALEX", "ALEXANDER", "ALF", "ALFRED", "ALI", "ALVIN", "AMANDUS", "AMIR", "AMUND", "ANAS", "ANDERS", "ANDRE", "ANDREAS", "ANTHONY", "ANTON", "ANTONIO", "ARE", "ARI", "ARIAN", "ARILD", "ARIN", "ARMAN", "ARN", "ARNE", "ARNT", "ARON", "ARTHUR", "ARVID", "ARYAN", "ASBJØRN", "ASGEIR", "ASK", "ASKIL", "ASLAK", "ATLE", "AUDUN", "AUGUST", "AXEL", "BALDER", "BASTIAN", "BEN", "BENDIK", "BENJAMIN", "BERNHARD", "BERNT", "BILAL", "BIRGER", "BIRK", "BJARNE", "BJØRN", "BJØRNAR", "BO", "BRAGE", "BREDE", "BRIAN", "BROR", "BRYNJAR", "BØRGE", "BÅRD", "CARL", "CASPER", "CATO", "CHRIS", "CHRISTER", "CHRISTIAN", "CHRISTOFFER", "CHRISTOPHER", "COLIN", "CONRAD", "CORNELIUS", "DAG", "DAN", "DANI", "DANIAL", "DANIEL", "DAVID", "DENIS", "DENNIS", "DIDRIK", "DOMINIC", "EDVARD", "EDVIN", "EDWARD", "EGIL", "EINAR", "EIRIK", "EIVIND", "ELDAR", "ELIAS", "ELLIOT", "EMANUEL", "EMIL", "EMILIAN", "EMRE", "EMRIK", "ENDRE", "ERIC", "ERIK", "ERLAND", "ERLEND", "ERLING", "ESKIL", "ESKILD", "ESPEN", "EVEN", "FABIAN", "FALK", "FELIX", "FERDINAND", "FILIP", "FILLIP", "FINN", "FRANK", "FREDERIK", "FREDRICK", "FREDRIK", "FRODE", "GABRIEL", "GARD", "GAUTE", "GEIR", "GEORG", "GJERMUND", "GLENN", "GUNNAR", "GUSTAV", "GØRAN", "HAAKON", "HALLVARD", "HALVARD", "HALVOR", "HAMZA", "HANS", "HARALD", "HARIS", "HASSAN", "HAUK", "HEINE", "HELGE", "HENNING", "HENRIK", "HENRY", "HERMAN", "HERMANN", "HUGO", "HUSSEIN", "HÅKON", "HÅVAR", "HÅVARD", "IAN", "IBRAHIM", "IDAR", "ILYAS", "IMRE", "INGE", "ISAAC", "ISAC", "ISAK", "ISMAIL", "IVAN", "IVAR", "IVER", "JACK", "JACOB", "JAKOB", "JAKUB", "JAMES", "JAN", "JARAND", "JARDAR", "JARL", "JARLE", "JASPER", "JENS", "JEPPE", "JESPER", "JIM", "JIMMY", "JO", "JOACHIM", "JOACIM", "JOAKIM", "JOAR", "JOEL", "JOHAN", "JOHANN", "JOHANNES", "JOHN", "JOHNNY", "JON", "JONAH", "JONAS", "JONATAN", "JONATHAN", "JONE", "JOSEF", "JOSHUA", "JOSTEIN", "JULIAN", "JULIUS", "JUSTIN", "JØRAN", "JØRGEN", "JØRN", "KAI", "KARL", "KARSTEN", "KASPAR", "KASPER", "KEN", "KENNETH", "KENT", "KEVIN", "KHALID", "KIM", "KJARTAN", "KJELL", "KJETIL", "KNUT", "KONRAD", "KORNELIUS", "KRISTER", "KRISTIAN", "KRISTOFFER", "KYRRE", "LARS", "LASSE", "LAURITS", "LAURITZ", "LAVRANS", "LEANDER", "LEIF", "LEO", "LEON", "LEONARD", "LEVI", "LIAM", "LIBAN", "LINUS", "LOKE", "LOUIS", "LUCA", "LUCAS", "LUDVIG", "LUDVIK", "LUKA", "LUKAS", "MADS", "MAGNAR", "MAGNE", "MAGNUS", "MAHAD", "MARCO", "MARCUS", "MARIUS", "MARK", "MARKUS", "MARTIN", "MARTINIUS", "MARTINUS", "MATHEO", "MATHEUS", "MATHIAS", "MATIAS", "MATS", "MATTEO", "MATTEUS", "MATTIAS", "MATTIS", "MAX", "MAXIMILIAN", "MELVIN", "MICHAEL", "MIKA", "MIKAEL", "MIKAIL", "MIKAL", "MIKKEL", "MILAN", "MOHAMED", "MOHAMMAD", "MOHAMMED", "MONS", "MORGAN", "MORTEN", "MUHAMMAD", "MUHAMMED", "MUSTAFA", "NATANIEL", "NATHANIEL", "NICHOLAS", "NICKLAS", "NICLAS", "NICOLAI", "NICOLAS", "NICOLAY", "NIKLAS", "NIKOLAI", "NIKOLAS", "NIKOLAY", "NILS", "NJÅL", "NOA", "NOAH", "ODD", "ODIN", "OLA", "OLAF", "OLAI", "OLAV", "OLE", "OLE_MARTIN", "OLIVER", "OLVE", "OMAR", "OSCAR", "OSKAR", "OTTO", "OVE", "PATRICK", "PATRIK", "PAUL", "PEDER", "PELLE", "PER", "PETER", "PETTER", "PHILIP", "PHILLIP", "PREBEN", "PÅL", "RAGNAR", "RASMUS", "RAVN", "RAYAN", "RAYMOND", "REIDAR", "REMI", "REMY", "RENE", "RICHARD", "RIKARD", "ROBERT", "ROBIN", "ROGER", "ROLF", "RONNY", "ROY", "RUBEN", "RUNAR", "RUNE", "SAID", "SAM", "SAMUEL", "SANDER", "SCOTT", "SEAN", "SEBASTIAN", "SEVERIN", "SHAWN", "SIGBJØRN", "SIGMUND", "SIGURD", "SIGVE", "SILAS", "SIMEN", "SIMON", "SINDRE", "SIVERT", "SJUR", "SNORRE", "SONDRE", "STEFAN", "STEFFEN", "STEIN", "STEINAR", "STEN", "STEVEN", "STIAN", "STIG", "STORM", "STÅLE", "SVEIN", "SVEINUNG", "SVEN", "SVERRE", "SYED", "SYVER", "SØLVE", "TAGE", "TARALD", "TARJEI", "TEO", "TEODOR", "TERJE", "THEO", "THEODOR", "THOMAS", "THOR", "TIM", "TINIUS", "TOBIAS", "TOM", "TOMAS", "TOMMY", "TONY", "TOR", "TORBEN", "TORBJØRN", "TORD", "TORE", "TORGEIR", "TORJE", "TORJUS", "TORKEL", "TORMOD", "TORSTEIN", "TRISTAN", "TROND", "TROY", "TRULS", "TRYGVE", "TRYM", "ULRIK", "VEBJØRN", "VEGAR", "VEGARD", "VEMUND", "VETLE", "VICTOR", "VIDAR", "VIKTOR", "VILJAR", "VINCENT", "WILHELM", "WILLIAM", "YNGVE", "YUSUF", "ØIVIND", "ØRJAN", "ØYSTEIN", "ØYVIND", "ÅDNE", "ÅSMUND", "ZAKARIA", "ZANDER" };
        public static readonly string[] LastNamesMale = new[] { "Hansen", "Johansen", "Olsen", "Larsen", "Andersen", "Nilsen", "Pedersen", "Kristiansen", "Jensen", "Karlsen", "Johnsen", "Pettersen", "Eriksen", "Berg", "Haugen", "Hagen", "Johannessen", "Andreassen", "Jacobsen", "Halvorsen", "Jørgensen", "Dahl", "Henriksen", "Lund", "Sørensen", "Jakobsen", "Gundersen", "Moen", "Iversen", "Svendsen", "Strand", "Solberg", "Martinsen", "Knutsen", "Paulsen", "Eide", "Bakken", "Kristoffersen", "Mathisen", "Lie", "Rasmussen", "Amundsen", "Kristensen", "Lunde", "Bakke", "Fredriksen", "Berge", "Moe", "Nygård", "Solheim", "Andresen", "Lien", "Knudsen", "Holm", "Christensen", "Hauge", "Nielsen", "Evensen", "Hanssen", "Sæther", "Aas", "Nguyen", "Myhre", "Thomassen", "Simonsen", "Haugland", "Berntsen", "Sivertsen", "Danielsen", "Arnesen", "Næss", "Rønning", "Antonsen", "Haug", "Sandvik", "Edvardsen", "Ellingsen", "Gulbrandsen", "Thorsen", "Vik", "Ruud", "Isaksen", "Birkeland", "Strøm", "Ødegård", "Aasen", "Tangen", "Jenssen", "Eliassen", "Mikkelsen", "Bøe", "Aune", "Myklebust", "Helland", "Abrahamsen", "Brekke", "Tveit", "Christiansen", "Engen", "Madsen" };

        /// <summary>
        /// Lower-cases and trims the name, collapses runs of spaces, then title-cases it with the
        /// current thread culture; for example, "ALEKSANDER" becomes "Aleksander". Lowering first
        /// matters because ToTitleCase leaves words that are fully upper case unchanged.
        /// </summary>
        private static string ToNameCase(string name)
        {
            string result = name.ToLower(CultureInfo.CurrentCulture).Trim();
            // Each Replace only shortens runs of spaces, so the loop repeats until no double space
            // is left; four spaces need two passes, going from four to two and then to one.
            while (result.Contains("  "))
            {
                result = result.Replace("  ", " ");
            }
            return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(result.ToLower(CultureInfo.CurrentCulture));
        }

        public void Dispose()
        {
            // Releases the Bind subscription so the bound collection stops following the source
            // list.
            _sub?.Dispose();
        }
    }

    /// <summary>
    /// Dummy entry for one student or group. ReactiveObject provides change notification, but the
    /// auto-property setters here never raise it.
    /// </summary>
    public sealed class StudentOrGroupDesignVM : ReactiveObject, IStudentOrGroupVM
    {
        /// <summary>
        /// Leaves every property at its default: names and texts are null, and both IsStudent and
        /// IsGroup are false.
        /// </summary>
        public StudentOrGroupDesignVM()
        {
        }

        /// <summary>
        /// Always builds a student rather than a group, with fixed foot-length and centre-of-mass
        /// texts, an empty StudentDetails and no group members.
        /// </summary>
        public StudentOrGroupDesignVM(string name, string handednessText, string handicapText, string email, string shortenedName)
        {
            Name = name;
            HandednessText = handednessText;
            HandicapText = handicapText;
            Email = email;
            IsStudent = true;
            IsGroup = false;
            ShortenedName = shortenedName;
            StudentDetails = new StudentDetails();
            FootLengthText = "24 cm";
            CenterOfMassZText = "28 cm";
            StudentsInGroup = null;
        }

        /// <summary>
        /// Both IDs have private setters that nothing here calls, so they stay null and no lookup
        /// by id can match this item.
        /// </summary>
        public int? StudentID { get; private set; }

        public int? GroupID { get; private set; }

        public string Name { get; }

        public string HandednessText { get; }

        public string HandicapText { get; }

        public string FootLengthText { get; }

        public string CenterOfMassZText { get; }

        public string Email { get; }

        public StudentDetails StudentDetails { get; }

        public bool IsStudent { get; }

        public bool IsGroup { get; }

        public List<Student> StudentsInGroup { get; set; }

        public string ShortenedName { get; }

        public bool IsSelected { get; set; }

        public bool IsGolfRelated { get; set; }

        public bool IsSkiJumpRelated { get; set; }

        public bool IsBaseballRelated { get; set; }

        public bool HasSportsAssociated { get; set; }

        /// <summary>
        /// The getter builds a new ReactiveCommand on every read. Executing it raises
        /// SelectItemRequested with this item, and it does nothing when no handler is attached.
        /// </summary>
        public ICommand SelectItemCommand
        {
            get
            {
                return ReactiveCommand.Create(() =>
                  {
                      SelectItemRequested?.Invoke(this);
                  });
            }
        }
        public event Action<IStudentOrGroupVM> SelectItemRequested;
    }
}
