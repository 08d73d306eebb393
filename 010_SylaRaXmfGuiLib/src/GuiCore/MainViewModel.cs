/*
 * Caches one view model per type on top of the MainModel and sets up speech control, routing the
 * recognized phrase "go back" to the core back-navigation command. Pages get view models from
 * CreateModelInstance and hand them back through DestroyModel, which clears the cache entry so the
 * next request builds a new one.
 */
using System;
using System.Collections.Generic;
using SylaRa.Core.Models;
using SylaRa.WpfCore.SpeechControl;
using SylaRa.Xmf.MainLib;

namespace SylaRa.Xmf.GuiLib.GuiCore
{
    public sealed class MainViewModel : BaseViewModel
    {
        private readonly Dictionary<Type, BaseViewModel> _viewModels = new Dictionary<Type, BaseViewModel>();

        public MainViewModel(MainModel parent)
            : base(parent)
        {
            MainModel = parent;

            SpeechReader.Initialize();
            SpeechReader.Recognized += SpeechReaderRecognized;
            AddBasicSpeechCommands();
        }

        public MainModel MainModel
        {
            get;
            private set;
        }

        public override void Destroy(DestroyReason reason, string details)
        {
        }

        public void DestroyModel(NotifyBaseModel model, DestroyReason reason, string details)
        {
            if (model == null)
            {
                return;
            }
            model.Destroy(reason, details);

            // Keys by the runtime type, which equals the typeof(TModel) key used when the instance
            // was created.
            var type = model.GetType();
            if (!_viewModels.ContainsKey(type))
            {
                return;
            }

            _viewModels.Remove(type);
        }

        /// <summary>
        /// Returns the cached instance for TModel if there is one; otherwise creates it with
        /// MainModel as the only constructor argument, so TModel needs a matching constructor. The
        /// lock makes the check and the add a single step.
        /// </summary>
        public TModel CreateModelInstance<TModel>()
            where TModel : BaseViewModel
        {
            lock (_viewModels)
            {
                if (_viewModels.ContainsKey(typeof(TModel)))
                {
                    return _viewModels[typeof(TModel)] as TModel;
                }

                var model = Activator.CreateInstance(typeof(TModel), MainModel) as TModel;
                _viewModels.Add(typeof(TModel), model);

                return model;
            }
        }

        private void AddBasicSpeechCommands()
        {
            SpeechReader.Add(
                "go back");
        }

        private void SpeechReaderRecognized(object sender, string word)
        {
            switch (word)
            {
                case "go back":
                    Core.Commands["Core.Models.PageModel.GoBack"].Execute(null);
                    break;
            }
        }
    }
}
