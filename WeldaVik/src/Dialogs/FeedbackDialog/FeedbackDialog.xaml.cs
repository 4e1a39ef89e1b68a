/*
 * Runs a star-rating feedback dialog. FeedbackDialogViewModel turns named star clicks into a 0–5
 * rating and filled or unfilled images for each star, and records analytics events. On submit it
 * posts the rating, review text, email, app version and client id as JSON over HTTP. The fill
 * state of the stars lives in one StarState instance shared by ProcessStarsState,
 * SetStarsOnIncrease and SetStarsOnDecrease. The lit stars always form an unbroken run starting at
 * Bad, so the rating equals the number of lit stars. PostFeedback sends only when UrlAndKey
 * returns a non-blank URL.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using log4net;

using Newtonsoft.Json;

using TORVOVO.Core;
using TORVOVO.Core.Application;

using PrintEngine.UI.Common;

namespace TORVOVO.Shell.Dialogs.FeedbackDialog
{
    /// <summary>
    /// Star positions in display order; a lit star contributes a rating of its value plus one, so
    /// Excellent lit means 5. None (5) is the "ignore nothing" default of SetStarsOnDecrease and is
    /// not a clickable star.
    /// </summary>
    public enum Stars
    {
        Bad = 0,
        Poor = 1,
        Fair = 2,
        Good = 3,
        Excellent = 4,
        None = 5
    }

    public partial class FeedbackDialog : Window
    {
        /// <summary>
        /// Builds the window from its XAML only; all feedback behaviour sits in
        /// FeedbackDialogViewModel.
        /// </summary>
        public FeedbackDialog()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Property setters raise PropertyChanged only when the value really changes, except
    /// ReviewControlVisiblity, which raises it on every set.
    /// </summary>
    internal class FeedbackDialogViewModel : INotifyPropertyChanged
    {
        // Star images: Make a new image/image source property for each star image
        // Set each star individually when it is hovered over
        private const string unFilledBmpUri = @"pack://application:,,,/TORVOVO.Presentation;component/Images/star_unfilled.png";
        /// <summary>
        /// Pack URIs point at image resources inside the TORVOVO.Presentation assembly; each is
        /// loaded once in the constructor and reused by every star.
        /// </summary>
        private const string filledBmpUri = @"pack://application:,,,/TORVOVO.Presentation;component/Images/star_filled.png";

        private IAnalyticsService _analyticService;
        private ILog _logger;

        /// <summary>
        /// Holds the rating 0 to 5; ProcessStarsState writes this field directly, so those writes
        /// raise no StarRating notification.
        /// </summary>
        private int _starNumberRating;
        private string _emailAddress;
        private string _reviewText;
        private ImageSource _unfilledStar;
        private ImageSource _filledStar;
        /// <summary>
        /// Per-star images; this class only ever assigns them the _filledStar or _unfilledStar
        /// instance, so filling a star is a reference swap, not a new bitmap.
        /// </summary>
        private ImageSource _StarImageBad;
        private ImageSource _StarImagePoor;
        private ImageSource _StarImageFair;
        private ImageSource _StarImageGood;
        private ImageSource _StarImageExcellent;

        private bool _reviewControlVisiblity;
        /// <summary>
        /// Backs FeedbackButtonsEnabled; after every star click it mirrors whether any star is lit.
        /// </summary>
        private bool _submitButtonEnabled;

        public FeedbackDialogViewModel()
        {
            // StarClicked expects a string parameter naming the star, such as "GoodStarClicked";
            // OnStarClicked maps it to a Stars value.
            StarClicked = new RelayCommand(OnStarClicked);

            // Write review link command setup
            WriteReviewCommand = new RelayCommand(OnWriteReviewCommand);

            // Setup the close window command
            CloseWindowCommand = new RelayCommand<Window>(OnCloseWindowCommand);

            // Both bitmaps are created before the per-star properties so that every star starts
            // pointing at the shared unfilled instance.
            _unfilledStar = new BitmapImage(new Uri(unFilledBmpUri));
            _filledStar = new BitmapImage(new Uri(filledBmpUri));
            StarImageBad = _unfilledStar;
            StarImagePoor = _unfilledStar;
            StarImageFair = _unfilledStar;
            StarImageGood = _unfilledStar;
            StarImageExcellent = _unfilledStar;

            // The review area stays hidden until a star or the write-review command fires; the
            // buttons stay disabled until a star is lit.
            ReviewControlVisiblity = false;
            FeedbackButtonsEnabled = false;

            // Services are fetched once here from BWServiceLocator.Current and kept for the
            // object's lifetime.
            _analyticService = BWServiceLocator.Current.GetAnalyticsService();
            _logger = BWServiceLocator.Current.GetLogger<TORVOVO.Shell.NotificationCenter.EmailAddressInputBox>();
        }

        /// <summary>
        /// OnSubmitReviewProcess treats 0 as no rating given.
        /// </summary>
        public int StarRating
        {
            get { return _starNumberRating; }
            set
            {
                if (_starNumberRating != value)
                {
                    _starNumberRating = value;
                    OnPropertyChanged(nameof(StarRating));
                }
            }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }

            set
            {
                if (_emailAddress != value)
                {
                    _emailAddress = value;
                    OnPropertyChanged(nameof(EmailAddress));
                }
            }
        }

        public string ReviewText
        {
            get { return _reviewText; }

            set
            {
                if (_reviewText != value)
                {
                    _reviewText = value;
                    OnPropertyChanged(nameof(ReviewText));
                }
            }
        }

        public ImageSource UnfilledStar
        {
            get { return _unfilledStar; }
            set
            {
                if (_unfilledStar != value)
                {
                    _unfilledStar = value;
                    OnPropertyChanged(nameof(UnfilledStar));
                }
            }
        }

        public ImageSource FilledStar
        {
            get { return _filledStar; }
            set
            {
                if (_filledStar != value)
                {
                    _filledStar = value;
                    OnPropertyChanged(nameof(FilledStar));
                }
            }
        }

        // ===============================
        // Per-star image properties
        // ===============================
        public ImageSource StarImageBad
        {
            get { return _StarImageBad; }
            set { if (_StarImageBad != value) { _StarImageBad = value; OnPropertyChanged(nameof(StarImageBad)); } }
        }

        public ImageSource StarImagePoor
        {
            get { return _StarImagePoor; }
            set { if (_StarImagePoor != value) { _StarImagePoor = value; OnPropertyChanged(nameof(StarImagePoor)); } }
        }

        public ImageSource StarImageFair
        {
            get { return _StarImageFair; }
            set { if (_StarImageFair != value) { _StarImageFair = value; OnPropertyChanged(nameof(StarImageFair)); } }
        }

        public ImageSource StarImageGood
        {
            get { return _StarImageGood; }
            set { if (_StarImageGood != value) { _StarImageGood = value; OnPropertyChanged(nameof(StarImageGood)); } }
        }

        public ImageSource StarImageExcellent
        {
            get { return _StarImageExcellent; }
            set { if (_StarImageExcellent != value) { _StarImageExcellent = value; OnPropertyChanged(nameof(StarImageExcellent)); } }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool ReviewControlVisiblity
        {
            get { return _reviewControlVisiblity; }
            set
            {
                _reviewControlVisiblity = value;
                OnPropertyChanged(nameof(ReviewControlVisiblity));
            }
        }

        /// <summary>
        /// Enabled exactly when StarState reports at least one lit star after the latest star
        /// click.
        /// </summary>
        public bool FeedbackButtonsEnabled
        {
            get { return _submitButtonEnabled; }
            set
            {
                if (_submitButtonEnabled != value)
                {
                    _submitButtonEnabled = value;
                    OnPropertyChanged(nameof(FeedbackButtonsEnabled));
                }
            }
        }

        public RelayCommand StarClicked { get; set; }
        public RelayCommand WriteReviewCommand { get; set; }
        public RelayCommand<Window> CloseWindowCommand { get; set; }

        /// <summary>
        /// The parameter is cast to string, so a non-string throws InvalidCastException. Null or an
        /// unknown name leaves the stars unchanged but still shows the review area. Example:
        /// "FairStarClicked" with nothing lit lights Bad, Poor and Fair and sets the rating to 3.
        /// </summary>
        private void OnStarClicked(object parameter)
        {
            string starName = (string)parameter;
            ReviewControlVisiblity = true;

            switch (starName)
            {
                case "BadStarClicked":
                    {
                        ProcessStarsState(Stars.Bad);
                        break;
                    }
                case "PoorStarClicked":
                    {
                        ProcessStarsState(Stars.Poor);
                        break;
                    }
                case "FairStarClicked":
                    {
                        ProcessStarsState(Stars.Fair);
                        break;
                    }
                case "GoodStarClicked":
                    {
                        ProcessStarsState(Stars.Good);
                        break;
                    }
                case "ExcellentStarClicked":
                    {
                        ProcessStarsState(Stars.Excellent);
                        break;
                    }
                default:
                    break;
            }

            // Recomputed after every click, so clearing the last star (clicking Bad while only Bad
            // is lit) disables the buttons again.
            FeedbackButtonsEnabled = _starState.IsAStarSelected();
        }

        /// <summary>
        /// Only reveals the review area; it changes no rating or button state.
        /// </summary>
        private void OnWriteReviewCommand(object parameter)
        {
            ReviewControlVisiblity = true;
        }

        /// <summary>
        /// A null window does nothing, so no close event is tracked.
        /// </summary>
        private void OnCloseWindowCommand(Window window)
        {
            if (window != null)
            {
                // Only this command's path records the close event; the submit path closes the
                // window from ReviewControl without it.
                _analyticService.TrackEvent(
                    GoogleAnalyticsConstants.VelmenixFeedbackWindowClosed,
                    $"Window closed (X button)");

                window.Close();
            }
        }

        // On selecting 'Submit' button, post the feedback if a rating or review was provided
        public void OnSubmitReviewProcess()
        {
            // Content means any star or non-whitespace review text; an email address alone does
            // not count.
            var revCont = (StarRating != 0) || (!string.IsNullOrWhiteSpace(ReviewText));

            // Tracked before the content check, so this event fires even when nothing is posted.
            _analyticService.TrackEvent(
                GoogleAnalyticsConstants.VelmenixFeedbackSubmitButtonClicked,
                $"Window closed (Submit button), review content submitted: {revCont}");

            if (!revCont)
            {
                // Star rating not provided / No review has been provided
                return;
            }

            // Only whether the email looks valid is tracked, as the text "True" or "False"; the
            // address itself goes to PostFeedback unchanged, valid or not.
            _analyticService.TrackEvent(
                GoogleAnalyticsConstants.VelmenixFeedbackEmailProvidedOnSubmit,
                IsValidEmail(EmailAddress).ToString());

            // Blocks the calling thread until the HTTP call finishes or fails; failures are logged
            // inside and never thrown back here.
            PostFeedback();
        }

        private static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            
            try
            {
                return System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shared lit flags for the five stars; only ProcessStarsState and the two SetStars methods
        /// change them.
        /// </summary>
        StarState _starState = new StarState();

        /// <summary>
        /// On each star click, we will always do the action for that star     
        /// (and others depending on which star is toggled). 
        /// Set the star fill states accordingly.
        /// </summary>
        /// <param name="lastStarClicked"></param>
        private void ProcessStarsState(Stars lastStarClicked)
        {
            // Cleared first; every real star case sets it again, and an unmatched value leaves it
            // 0.
            _starNumberRating = 0;

            switch (lastStarClicked)
            {
                case Stars.Bad:
                    {
                        // When the star above is lit, the click cuts the run back to end at this
                        // star instead of toggling it off. With Bad and Poor lit, clicking Bad
                        // leaves only Bad lit, rating 1.
                        if (_starState.bad && _starState.poor)
                        {
                            _starNumberRating = 1;
                            SetStarsOnDecrease(ignore: Stars.Bad);
                            return;
                        }

                        // Otherwise Bad is the top of the run or nothing is lit, so it toggles: on
                        // gives 1, off gives 0.
                        if (_starState.ToggleStarState(Stars.Bad) == true)
                        {
                            _starNumberRating = 1;
                        }
                        else
                        {
                            _starNumberRating = 0; // all off
                        }

                        SetStarsOnIncrease(Stars.Bad, _starState.bad);
                        break;
                    }

                case Stars.Poor:
                    {
                        // Same cut-back rule: with Bad through Fair lit, clicking Poor leaves Bad
                        // and Poor lit, rating 2.
                        if (_starState.poor && _starState.fair)
                        {
                            _starNumberRating = 2;
                            SetStarsOnDecrease(ignore: Stars.Poor);
                            return;
                        }

                        // Toggling Poor off gives 1 because Bad stays lit; toggling it on also
                        // fills Bad.
                        if (_starState.ToggleStarState(Stars.Poor) == true)
                        {
                            _starNumberRating = 2;
                        }
                        else
                        {
                            _starNumberRating = 1;
                        }

                        SetStarsOnIncrease(Stars.Poor, _starState.poor);
                        break;
                    }

                case Stars.Fair:
                    {
                        // With Bad through Good lit, clicking Fair leaves three stars, rating 3.
                        if (_starState.fair && _starState.good)
                        {
                            _starNumberRating = 3;
                            SetStarsOnDecrease(ignore: Stars.Fair);
                            return;
                        }

                        // Off keeps Bad and Poor lit (2); on fills both below it (3).
                        if (_starState.ToggleStarState(Stars.Fair) == true)
                        {
                            _starNumberRating = 3;
                        }
                        else
                        {
                            _starNumberRating = 2;
                        }

                        SetStarsOnIncrease(Stars.Fair, _starState.fair);
                        break;
                    }

                case Stars.Good:
                    {
                        // With all five lit, clicking Good drops Excellent and leaves four stars,
                        // rating 4.
                        if (_starState.good && _starState.excellent)
                        {
                            _starNumberRating = 4;
                            SetStarsOnDecrease(ignore: Stars.Good);
                            return;
                        }

                        // Off leaves Bad to Fair lit (3); on fills all four up to Good (4).
                        if (_starState.ToggleStarState(Stars.Good) == true)
                        {
                            _starNumberRating = 4;
                        }
                        else
                        {
                            _starNumberRating = 3;
                        }

                        SetStarsOnIncrease(Stars.Good, _starState.good);
                        break;
                    }

                case Stars.Excellent:
                    {
                        // Excellent has no star above it, so it always toggles: on lights all five
                        // (5), off leaves Good and below lit (4).
                        if (_starState.ToggleStarState(Stars.Excellent) == true)
                        {
                            _starNumberRating = 5;
                        }
                        else
                        {
                            _starNumberRating = 4;
                        }

                        SetStarsOnIncrease(Stars.Excellent, _starState.excellent);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears every star except ignore, then each later else branch relights the stars below
        /// ignore that earlier steps just cleared. Trace for ignore Fair: Bad is cleared, Poor is
        /// cleared, the Fair branch relights Bad and Poor, then Good and Excellent are cleared.
        /// Fair itself is left as it was. With the default None every star is cleared.
        /// </summary>
        private void SetStarsOnDecrease(Stars ignore = Stars.None)
        {
            // Reset the stars above the clicked one
            if (ignore != Stars.Bad)
            {
                StarImageBad = _unfilledStar; _starState.bad = false;
            }
            if (ignore != Stars.Poor)
            {
                StarImagePoor = _unfilledStar; _starState.poor = false;
            }
            else
            {
                StarImageBad = _filledStar; _starState.bad = true;
            }
            if (ignore != Stars.Fair)
            {
                StarImageFair = _unfilledStar; _starState.fair = false;
            }
            else
            {
                StarImageBad = _filledStar; StarImagePoor = _filledStar;
                _starState.bad = true; _starState.poor = true;
            }
            if (ignore != Stars.Good)
            {
                StarImageGood = _unfilledStar; _starState.good = false;
            }
            else
            {
                StarImageBad = _filledStar; StarImagePoor = _filledStar; StarImageFair = _filledStar;
                _starState.bad = true; _starState.poor = true; _starState.fair = true;
            }
            if (ignore != Stars.Excellent)
            {
                StarImageExcellent = _unfilledStar; _starState.excellent = false;
            }
            else
            {
                // Fill all stars up to excellent
                StarImageBad = _filledStar; StarImagePoor = _filledStar; StarImageFair = _filledStar; StarImageGood = _filledStar;
                _starState.bad = true; _starState.poor = true; _starState.fair = true; _starState.good = true;
            }
        }

        /// <summary>
        /// process star state and update property if true
        /// </summary>
        /// <param name="star"></param>
        private void SetStarsOnIncrease(Stars star, bool state)
        {
            // state is the star's new value from ToggleStarState. True fills the star and every
            // star below it, setting their flags too; false unfills only this star and leaves
            // lower stars lit. Example: Good with true lights Bad, Poor, Fair and Good.
            switch (star)
            {
                case Stars.Bad:
                    {
                        if (state == true)
                        {
                            StarImageBad = _filledStar;
                        }
                        else
                        {
                            StarImageBad = _unfilledStar;
                        }
                        break;
                    }
                case Stars.Poor:
                    {
                        if (state == true)
                        {
                            StarImageBad = _filledStar; _starState.bad = true;
                            StarImagePoor = _filledStar;
                        }
                        else
                        {
                            StarImagePoor = _unfilledStar;
                        }
                        break;
                    }
                case Stars.Fair:
                    {
                        if (state == true)
                        {
                            StarImageBad = _filledStar; StarImagePoor = _filledStar;
                            _starState.bad = true; _starState.poor = true;
                            StarImageFair = _filledStar;
                        }
                        else
                        {
                            StarImageFair = _unfilledStar;
                        }
                        break;
                    }
                case Stars.Good:
                    {
                        if (state == true)
                        {
                            StarImageBad = _filledStar; StarImagePoor = _filledStar; StarImageFair = _filledStar;
                            _starState.bad = true; _starState.poor = true; _starState.fair = true;
                            StarImageGood = _filledStar;
                        }
                        else
                        {
                            StarImageGood = _unfilledStar;
                        }
                        break;
                    }
                case Stars.Excellent:
                    {
                        if (state == true)
                        {
                            StarImageBad = _filledStar; StarImagePoor = _filledStar; StarImageFair = _filledStar; StarImageGood = _filledStar;
                            _starState.bad = true; _starState.poor = true; _starState.fair = true; _starState.good = true;
                            StarImageExcellent = _filledStar;
                        }
                        else
                        {
                            StarImageExcellent = _unfilledStar;
                        }
                        break;
                    }
                default:
                    break;
            }

        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised synchronously on the calling thread; with no subscribers the event is null and
        /// nothing is invoked.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Send review data to the configured feedback url
        /// No admin details, no user id or IP address data is needed here. 
        /// </summary>
        private void PostFeedback()
        {
            // Read on every post, so a changed configured URL applies to the next submission.
            UrlAndKey.GetUrlAndKey(out var url, out var feedbackKey);

            // A missing or blank URL is logged and nothing is sent; no exception reaches the
            // caller.
            if (string.IsNullOrWhiteSpace(url))
            {
                _logger.Error(
                    $"While posting user feedback, URL to post to cannot be null or an empty string:");

                return;
            }

            var appVersion = GetAppVersion();
            var clientId = _analyticService.GetClientId();

            // Serialize the content to JSON string
            var jsonContent = GetJsonSerializedContent(appVersion, clientId);

            // Post
            using (var request = new HttpRequestMessage(new HttpMethod("POST"), url))
            {
                // StringContent defaults to a text/plain type, so it is replaced with
                // application/json; the function key travels in the x-functions-key header.
                request.Content = new StringContent(jsonContent);
                request.Content.Headers.ContentType =
                    MediaTypeHeaderValue.Parse(@"application/json");
                request.Headers.TryAddWithoutValidation("accept", @"application/json");
                request.Headers.TryAddWithoutValidation("x-functions-key", feedbackKey);

                HttpResponseMessage httpResponse = null;
                try
                {
                    // The send runs on a thread-pool task while .Result blocks the caller; since
                    // the await runs off the calling thread, its continuation does not need the
                    // blocked thread. Failures arrive wrapped in an AggregateException.
                    httpResponse = Task.Run(async () =>
                    {
                        using (var httpClient = new System.Net.Http.HttpClient())
                        {
                            return await httpClient.SendAsync(request);
                        }
                    }).Result;

                    // A non-success status throws HttpRequestException, so HTTP errors reach the
                    // same log path as network failures.
                    httpResponse.EnsureSuccessStatusCode();
                }
                catch (Exception e)
                {
                    // Every failure is logged and dropped; the caller cannot tell whether the post
                    // succeeded.
                    _logger.Error(
                        $"While posting user feedback, exception: {e.Message}");
                }
                finally
                {
                    // The response is null when sending threw, hence the null-conditional dispose;
                    // the request is disposed by the enclosing using.
                    httpResponse?.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the version of the assembly holding this code, as dotted numbers such as
        /// 1.2.3.4.
        /// </summary>
        private string GetAppVersion()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var productVersion = assembly.GetName().Version; // WeldaVik version
            
            return productVersion.ToString();
        }

        private string GetJsonSerializedContent(string appVersion, string clientId)
        {
            // Property names of the anonymous object become the JSON keys AppVersion, Rating,
            // Review, Email and ClientId; a null review or email is written as JSON null by
            // default.
            var jsonContent = JsonConvert.SerializeObject(
                  new
                  {
                      AppVersion = @appVersion,
                      Rating = StarRating,
                      Review = ReviewText,
                      Email = EmailAddress,
                      ClientId = @clientId
                  });

            return jsonContent;
        }
    }

    /// <summary>
    /// Public flags that the view model both sets directly and flips through ToggleStarState.
    /// </summary>
    public class StarState
    {
        public bool bad = false;
        public bool poor = false;
        public bool fair = false;
        public bool good = false;
        public bool excellent = false;

        /// <summary>
        /// Returns the new state (on/off)
        /// </summary>
        /// <param name="star"></param>
        /// <returns></returns>
        public bool? ToggleStarState(Stars star)
        {
            // Flips one flag and returns its new value; Stars.None or any other value changes
            // nothing and returns null.
            switch (star)
            {
                case Stars.Bad:
                    {
                        bad = !bad;
                        return bad;
                    }
                case Stars.Poor:
                    {
                        poor = !poor;
                        return poor;
                    }
                case Stars.Fair:
                    {
                        fair = !fair;
                        return fair;
                    }
                case Stars.Good:
                    {
                        good = !good;
                        return good;
                    }
                case Stars.Excellent:
                    {
                        excellent = !excellent;
                        return excellent;
                    }
                default:
                    break;
            }
            return null;
        }

        public bool IsAStarSelected()
        {
            // True if any flag is set; under the view model's run-from-Bad rule this is the same
            // as bad being set.
            if (bad || poor || fair || good || excellent)
            {
                return true;
            }
            return false;
        }
    }
}
