/*
 * Holds one AppData for the whole program and moves it to and from an XML file in the executable's
 * folder, driven only by events: a LoadDataEvent reads the file and a SaveDataEvent writes it.
 * Read or write failures go to the log, and the data in memory stays as it was.
 */
using wellevia.Data;
using wellevia.Events;
using wellevia.Interfaces;
using wellevia.Logging;
using System;
using System.IO;
using System.Xml.Serialization;

namespace wellevia.Services
{
	/// <summary>
	/// Keeps the application data and reads or writes it as bttool.xml beside the executable.
	/// </summary>
	internal class DataService : IDataService
	{
		private readonly ILogger _log;
		private readonly IEventAggregator _eventAggregator;

		internal DataService(ILogger log, IEventAggregator eventAggregator)
		{
			_log = log;
			_eventAggregator = eventAggregator;
			// Defaults are in place before any load, so a missing or unreadable file leaves the
			// program with these.
			Data = new AppData();
			ConfigFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bttool.xml");

			_eventAggregator.Subscribe<LoadDataEvent>(OnLoadDataEvent);
			_eventAggregator.Subscribe<SaveDataEvent>(OnSaveDataEvent);
		}

		public AppData Data { get; private set; }
		public string ConfigFilePath { get; }

		private void OnLoadDataEvent(LoadDataEvent e)
		{
			if (!File.Exists(ConfigFilePath))
			{
				return;
			}
			try
			{
				var serializer = new XmlSerializer(typeof(AppData));
				using (var reader = new StreamReader(ConfigFilePath))
				{
					// Data becomes a new object, so anything that kept the earlier AppData or its
					// Settings still refers to the defaults.
					Data = (AppData)serializer.Deserialize(reader);
				}
			}
			catch (Exception ex)
			{
				// A broken file keeps the defaults.
				_log.Error("Could not load settings: " + ConfigFilePath, ex);
			}
		}

		private void OnSaveDataEvent(SaveDataEvent e)
		{
			try
			{
				var serializer = new XmlSerializer(typeof(AppData));
				using (var writer = new StreamWriter(ConfigFilePath))
				{
					serializer.Serialize(writer, Data);
				}
			}
			catch (Exception ex)
			{
				_log.Error("Could not save settings: " + ConfigFilePath, ex);
			}
		}
	}
}
