/*
 * Contract for translation work. It opens and saves source and target files, keeps the file paths,
 * language codes and shared TranslationItems, and runs a translation with Translate or, given
 * TranslateOptions, with TranslateCmd.
 */
using wellevia.Data;
using wellevia.Events;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace wellevia.Interfaces
{
    internal interface ITranslateService
    {
        void OpenFile(string file, bool isSource);

        /// <summary>
        /// Result reports whether the file was written.
        /// </summary>
        bool SaveToFile(string file, bool isSource);

        string SourceTranslationFile { get; set; }

        string SourceLanguageCode { get; set; }

        string TargetTranslationFile { get; set; }

        string TargetLanguageCode { get; set; }

        bool IsCanceled { get; set; }

        /// <summary>
        /// An ObservableCollection, so bound views see items as they are added or removed.
        /// </summary>
        ObservableCollection<TranslationItem> TranslationItems { get; }

        /// <summary>
        /// Language codes the online translation accepts.
        /// </summary>
        List<string> SupportedLanguageCodes { get; }
            
        Task<bool> Translate();

        Task<bool> TranslateCmd(TranslateOptions? cmdTranslate);
    }
}
