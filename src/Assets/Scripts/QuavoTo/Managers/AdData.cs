/*
 * Plain record for one advertised drama, filled by UserDataManager.ResponseAdURL; AtList starts
 * empty so parsing can append to it.
 */
using System;
using System.Collections.Generic;

namespace QuavoTo {
  [System.Serializable]
  public class AdData {
    public List<string> AtList{ get; set;}
    public string Url{ get; set; }
    public string Image { get; set;}
    public string PackageName { get; set;}
    public int Weight { get; set;}
    public AdData(){
      AtList = new List<string> ();
    }
  }
}
