/*
 * Keeps a searchable list of units for display. The constructor and AddUnit both feed a private
 * master list and then call SortUnits. SortUnits reapplies the last filter text through
 * FilterUnits. FilterUnits orders the master list by LastSend, newest first, and filters it by the
 * text. It refills the bound Units collection only when the result differs by count or by Id order
 * from what is already shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using Xamarin.Forms;
using AlsaRex.Resx;
namespace AlsaRex.ViewModel
{
  public class ViewModelUnits : ViewModelBase
    {
        #region Поля
        Unit selectedUnit;
        ObservableCollection<Unit> _units = new ObservableCollection<Unit>();
        /// <summary>
        /// Master list of every known unit; Units holds only the filtered, ordered subset of it
        /// that is shown.
        /// </summary>
        List<Unit> keepUnits = new List<Unit>();
        /// <summary>
        /// Last filter text, kept so SortUnits can reapply it after units are added; an empty value
        /// shows every unit.
        /// </summary>
        string _text = "";
        #endregion

        public ViewModelUnits()
        {
            
            Units.Clear();
            // ToList takes a snapshot, so units added to ProgramData.Units later do not appear
            // here unless passed to AddUnit.
            keepUnits = ProgramData.Units.ToList();
            SortUnits();

        }

public ObservableCollection<Unit> Units
        {
            get { return _units; }
            set
            {

                _units = value;
                OnPropertyChanged("Units");
            }
        }

        //Добавляем юниты в ЛистВью
        /// <summary>
        /// Добавить юнит в текущее состояние объекта
        /// </summary>
        /// <param name="u">Юнит для добавления</param>
        public void AddUnit(Unit u)
        {
            // Clearing first makes the count check in FilterUnits fail whenever any unit passes
            // the filter, forcing a full refill.
            Units.Clear();
            keepUnits.Add(u);            
            SortUnits();

        }


        //Возвращ/присваиваем выбранный юнит
        public Unit SelectedUnit
        {
            get
            {
                return selectedUnit;
            }
            set
            {
                selectedUnit = value;
                OnPropertyChanged("SelectedUnit");
            }
        }
        //Сортируем юниты без отображения от последней координаты(отправки)
        /// <summary>
        /// Сортирует юниты из текущего состояния объекта
        /// </summary>
        public void SortUnits()
        {
      
            FilterUnits(_text);

        }

        //Фильтруем юниты
        /// <summary>
        /// Фильтрует юниты из текущего состояния объекта по тексту
        /// </summary>
        /// <param name="text">Текст для фильтра</param>
        public void FilterUnits(string text)
        {
            _text = text;
			
            
            // Matching is a case-insensitive substring test on Name, Code, LicensePlate or
            // PhoneSim, and a null field never matches; for example "ab" matches Name "CAB-1".
            var filtered = keepUnits.OrderByDescending(t => t.LastSend).Where(t => { return (_text!="")?(((t.Name != null) ? t.Name.ToLower().Contains(text.ToLower()) : false) || ((t.Code != null) ? t.Code.ToLower().Contains(text.ToLower()) : false) || ((t.LicensePlate != null) ? t.LicensePlate.ToLower().Contains(text.ToLower()) : false) || ((t.PhoneSim != null) ? t.PhoneSim.ToLower().Contains(text.ToLower()) : false)):true; }).ToList();
            bool IsDifferent = false;
            // Rebuilding only on a real change avoids needless Clear/Add notifications to the
            // bound list on repeated filtering.
            if (Units.Count != filtered.Count) IsDifferent = true;
            else
            {
                foreach (Unit u in filtered)
                {
                    if (Units[filtered.IndexOf(u)].Id != u.Id)
                    {
                        IsDifferent = true;
                        break;
                    }
                }
            }
            if (IsDifferent)
            {
                // Clear and re-add keeps the same collection instance, so existing bindings to
                // Units stay attached.
                Units.Clear();
                foreach (Unit u in filtered)
                {
                    Units.Add(u);
                }
            }

        }
    }
}
