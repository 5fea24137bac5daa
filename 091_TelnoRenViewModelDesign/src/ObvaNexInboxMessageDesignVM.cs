/*
 * Supplies fixed sample data for an inbox message view at design time, with no services behind it.
 * The constructor fills the read-only text and picture properties with literals and picks the
 * category at random for each instance. Everything else keeps its default value. Nothing in the
 * class raises change notifications, so a bound view shows only what the constructor set or what a
 * caller assigns before binding.
 */
using System;
using System.Windows.Input;
using JetBrains.Annotations;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class ObvaNexInboxMessageDesignVM : IObvaNexInboxMessageVM
{
    public ObvaNexInboxMessageDesignVM()
    {
        RecordingTitle = "Recording Title";
        RecordingPictureUri = "http://1.vgc.no/drfront/images/2013/10/17/w=238;h=167;113836.jpg";
        SenderFirstName = "First";
        SenderLastName = "Last";
        SenderLastName = "Last";
        SenderFirstName = "First";
        SenderPictureUri = "http://2.vgc.no/drfront/images/2013/11/05/c=1,0,585,342;w=486;h=284;116955.jpg";
        RecipientPictureUri = "http://1.vgc.no/drfront/images/2013/11/05/c=493,104,391,314;w=388;h=311;116969.jpg";
        // Each instance makes its own Random, so about half the instances show "Lesson" and the
        // rest "Practice Event". A draw of exactly 0.5 or lower gives "Practice Event".
        RecordingCategory = new Random().NextDouble() > 0.5 ? "Lesson" : "Practice Event";
        // This is a verbatim string, so the blank lines and line breaks inside it are kept. That
        // gives the view several paragraphs of filler text to wrap and scroll.
        Message = @"Ian rush sterling mustachioed, sterling furry facial friend tony stark gentleman cappuccino collector village people ian rush mustachioed nuremberg rally lip warmer et sodales cum, graeme souness robot moustache furry facial friend tony stark nuremberg rally mustachioed Semi beard lip warmer country baron village people ian rush Leonine gentleman cappuccino collector dolor ipsum sterling et sodales cum man markings burt reynolds. Toothbrush lip warmer will you do the fandango village people man markings give him what-for sportacus old man in pub, ron jeremy village people rugged brad pitt old man in pub sportacus lip warmer 118 118 man markings lorreto del mar give him what-for will you do the fandango bad guy toothbrush?

Success et sodales cum sweat irrigator, hulk hogan knavish rogue frontiersman imperial ian rush, iron tache success imperial john aldridge I drink your milkshake et sodales cum old west sheriff walrus ian rush cream bun disaster knavish rogue frontiersman sweat irrigator, hulk hogan brad pitt worn with distinction. Mexican’t super mario worn with distinction charming villain timothy dalton, Fallen eyebrow rugged I drink your milkshake theodore roosevelt timothy dalton charming villain musketeer worn with distinction che guevara mexican’t super mario, Fallen eyebrow old man in pub che guevara super mario crumb catcher charming villain timothy dalton mexican’t worn with distinction I drink your milkshake theodore roosevelt musketeer mouth coiffure rugged.

Brigadier circus strongman clive dunn barber shop quartet don’t panic, ian botham clive dunn cunning like a fox village people don’t panic handsome circus strongman barber shop quartet casual style hello, we’re cockneys goose sterling brigadier.

Imperial blacksmith rugged et pencil devilish cad lemmy borat hairy kiss..

Sweat irrigator, doctor strange albert einstein iron tache rugged charming villain off-piste Milkshake issues? Louis xiii pencil joseph stalin clive dunn derek griffiths yosemite sam handsome, louis xiii derek griffiths joseph stalin pencil doctor strange ron jeremy toothbrush handsome clive dunn yosemite sam brigadier top gun.
";
    }

    public string RecipientPictureUri { get; }
    public string RecordingTitle { get; }
    public string RecordingPictureUri { get; }
    public string SenderFirstName { get; }
    public string Message { get; }

    /// <summary>
    /// Nothing in the class sets SentDate, so it stays default(DateTime), which is
    /// DateTime.MinValue.
    /// </summary>
    public DateTime SentDate { get; private set; }
    public string RecordingCategory { get; }

    /// <summary>
    /// The three commands are never assigned here and remain null, so controls bound to them have
    /// no command to run.
    /// </summary>
    public ICommand DiscardCommand { get; private set; }
    public ICommand ImportCommand { get; private set; }

    /// <summary>
    /// The download state is held in plain settable auto-properties that raise no notification. A
    /// designer can set them before binding, but a bound view is not told of later changes.
    /// </summary>
    public int DownloadProgress { get; set; }
    public bool IsDownloading { get; set; }

    public bool IsIndeterminate { get; set; }

    public bool CanDownload { get; set; }
    public ICommand AcceptShareRequestCommand { get; private set; }

    public string SenderLastName { get; }
    /// <summary>
    /// Consumers are told this may be null, although this constructor always assigns a picture URI.
    /// </summary>
    [CanBeNull]
    public string SenderPictureUri { get; }

    /// <summary>
    /// RecipientFirstName and RecipientLastName are never set here and stay null, unlike the sender
    /// names.
    /// </summary>
    public string RecipientFirstName { get; private set; }

    public string RecipientLastName { get; private set; }
}
