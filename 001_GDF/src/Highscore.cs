/*
 * Plain data holder for one high-score entry: six public fields, no behaviour.
 */
using System;

namespace GDF
{
    public class Highscore
    {
        public string Spelnaam;
        public string Level;
        public DateTime Invoerdatum;
        public int Score;
        public int Tijdsduur;
        public string Spelernaam;
    }
}
