/*
 * Unity component that serves persisted IStat objects from the storage service, buffers updates
 * until SaveStats flushes them, and preloads every stat type once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Stat;
using UnityEngine;

public class StatService : MonoBehaviour, IStatService {
	private readonly List<Type> _updatedTypes = new List<Type>();
	private bool _isStatLoaded;

	/// <summary>
	/// A fresh default instance is returned when nothing is stored, and it stays unsaved until
	/// UpdateStat and SaveStats.
	/// </summary>
	public T GetStat<T>() where T : IStat {
		var stat = ServiceLocator.Resolve<IStorageService>().ResolveData<T>();
		if (stat == null) {
			stat = Activator.CreateInstance<T>();
		}
		return stat;
	}

	/// <summary>
	/// Records the static type argument, so the same type may be listed and saved more than once.
	/// </summary>
	public void UpdateStat<T>(T stat) where T : IStat {
		ServiceLocator.Resolve<IStorageService>().UpdateOnMemory(stat);
		_updatedTypes.Add(typeof (T));
	}

	public void SaveStats() {
		var storageService = ServiceLocator.Resolve<IStorageService>();
		foreach (var updatedType in _updatedTypes) {
			storageService.SaveOnMemoryDataLatent(updatedType);
		}
		_updatedTypes.Clear();
	}

	private void Update() {
		LoadAllStat();
	}

	/// <summary>
	/// The flag is set before the scan, so the preload runs on the first frame only and is not
	/// retried if it fails. Only this class's assembly is searched.
	/// </summary>
	public void LoadAllStat() {
		if (_isStatLoaded) {
			return;
		}
		_isStatLoaded = true;
		foreach (var type in GetType().Assembly.GetTypes().Where(type => typeof (IStat).IsAssignableFrom(type))) {
			ServiceLocator.Resolve<IStorageService>().ResolveData(type);	
		}
	}
}
