/*
 * Keeps two ASCII-armoured PGP public key blocks as text and turns either one into a PgpKeyMessage
 * when asked. Each getter passes its stored text to AsciiArmourParser.GetMessage and casts the
 * result to PgpKeyMessage. Nothing is cached in this class, so each call runs the parser again on
 * the same string. The two getters share no state and can be called in any order or not at all.
 * The key text is only read here, never changed, so both getters always parse the same input for
 * the life of the process.
 */
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal static class PlatypatchRootKeys
    {
        /// <summary>
        /// Uses a direct cast rather than 'as', so if the parser returns some other message type
        /// the call throws InvalidCastException instead of handing back null; a null from the
        /// parser passes through the cast as null.
        /// </summary>
        public static PgpKeyMessage GetSandboxKey()
        {
            return (PgpKeyMessage)AsciiArmourParser.GetMessage(_sandboxKey);
        }
        
        /// <summary>
        /// Same as GetSandboxKey but reads the second stored block; the two differ only in which
        /// string is parsed.
        /// </summary>
        public static PgpKeyMessage GetLiveKey()
        {
            return (PgpKeyMessage)AsciiArmourParser.GetMessage(_liveKey);
        }
        
        /// <summary>
        /// Static readonly fields are set by the type initializer before any static member runs, so
        /// the getters above can read them even though they are declared below. The armour text
        /// uses CRLF line breaks and keeps a blank line between the BEGIN line and the base64 body,
        /// which the armour format needs to tell headers from data; the line starting with '='
        /// before the END line is the armour checksum, so any edit to the body must keep them
        /// consistent.
        /// </summary>
        private static readonly string _sandboxKey = "-----BEGIN PGP PUBLIC KEY BLOCK-----\r\n\r\nmQENBFybl7IBCADZldgajZrF5IcwiwVUMrP6bcF2kY+MLj8uzfiUGzyZ3xvBeuOQ\r\nM6r3SoCHyjMAUgwqiNKPQl0htApadjP8EsBHzxKnUnztSLKi5ElCg/k21+3P4Hmm\r\n93BzSL7+XijbWQ2h58ph/lBeWxKbppjJ1yVsyiTA5IMqRxvLL7ZBDPa80AUtucwn\r\nI2OWDK1hwJM3Km17Y01WizFVEFgUj+gCCp9feLWqHzRtrGNkiXoGHbq+699P8pU1\r\nQ9CYoJi32uBKvnyu4vWI1xKRfWMxVe2uSwFD3u2uHUko78WdrYC2pecaHBZay/wo\r\npObPlDk5gsG9C/24zXBPkY1411Nkly/48tHrABEBAAG0VVBhcmFkb3ggSW50ZXJh\r\nY3RpdmUgRGlzdHJpYnV0aW9uIChSb290IEtleSAtIFNhbmRib3gpIDxkZXZvcHNA\r\ncGFyYWRveGludGVyYWN0aXZlLmNvbT6JATgEEwEIACIFAlybl7ICGwMGCwkIBwMC\r\nBhUIAgkKCwQWAgMBAh4BAheAAAoJEFwTZB+1aaRM5TQIALzuUzED3nCf47Ml2c0Y\r\nYIl3YrzkPQDMcIhPHFiYx+1NOFuERh3zJhdh+biHyOYDvXMxkjUISgCjlXJMqOOP\r\njZJ0JsnChBK5oU/Z1vJHop9MHevcQBJ/Yp+d799oENQapEqnrah4uWCxYeMNmkRt\r\nVIWiLjyzjWWeyIBLWUpK8uiFxPRXS6kf3KYOuarFZqaD1eM8ZyAIvmkvvMr8u6Ww\r\nq6Mt3z71VGL5DlFxZ5EaJAyDgPR+P0r21vao4Vewwq3rJyL1mdNtyRWRQ1tRhb8L\r\nw9FPGvHl4cu/7mynx0FFqvWsEqvsMLbFf1CmJKEa7iDQXGN1kwlPHt4OGbNR00cW\r\nqCG5AQ0EXJuXsgEIAO4+z1FhrldR1e0ma9pdMIqXjhxPZFt/cGSwIbue2daE9jeN\r\n4BlAKjBCl/8cboFkrmg3QxNoxOfX0owoIr5FpLxipnzFN9ebLVgQxcBdpNP4EDNx\r\n8lEsjeupHDWj9hl9c1J5gZaxhNkcsBMgLINjEVCZHGdFl0pDLY6Hsvc6PHcYzJdR\r\nBjnrCSmRY2zsfBk/owm/t0TJdlwZ+FtZNDZgwDobY7nrxTCzM1wQJdoVhfaHw12W\r\nXnr2zioWnV/c4nwDtbrI2OhtH7FzTeJQ1LKz7PNnl8Kf45hXcRTIUEUQlywi1IWN\r\n8TDku2DjmLk4UXNJcyqJkAvQbqlYkebqkUb1IH0AEQEAAYkBHwQYAQgACQUCXJuX\r\nsgIbDAAKCRBcE2QftWmkTFqvB/4xsigOAGtV+rAU16kac0CiGc/zQzsNMvdrDpuD\r\nCZOi0hoIPq0VLHMY82eLW/oIxKswdf+WlEcwQZcdsicXjGBekbqTKYi/0yDe5bP9\r\nmZ48IUooG95gBlVJVbAgfNqOv5wuFqvNBl0Rx8COWnGVlZQcATJTn9lfxIcM/yAW\r\nHOSKdgeqPtIqfxy1l+K9TUa1fyvjpFZJ0M1Nct1Yp83QB9mG1DsYyevhOveB1S/b\r\ndMejnRXrjo2JB0nYp3ZYJNuJspODbp8RH1kzXOxbPcPh4NiLbcWOQThqpw2r6tHW\r\ncxZpEkEo8syTDrkCgm3u5nDo2RFTxMY298Gbpy9AkiSsvgMx\r\n=3JRo\r\n-----END PGP PUBLIC KEY BLOCK-----";
        /// <summary>
        /// Unlike the block above, this one carries a Version header line before the blank line, so
        /// the parser must accept armour headers; the header carries no key data and the base64
        /// body and checksum follow as before.
        /// </summary>
        private static readonly string _liveKey = "-----BEGIN PGP PUBLIC KEY BLOCK-----\r\nVersion: GnuPG v2\r\n\r\nmQINBFkQVegBEADZkzB9+9K3wpnmvvbUHfEFP1LWKPGGxOdPac7tvmtILeaHO6YS\r\nco/dJPh3S7c9IC0PeCoR/4+xioymVOy4VNTNHoZ2MbOujzrlsnvNHHKHaDdfKyJS\r\nXlCxf+xo0201Y308sxrJqG3ul/DqzLXAjoXCckR6RSf7RFNjMvb45pszZ6IcO6jd\r\nvV0y1a3ST0fLQlpZ8Y4tIu8QAkGfv8xzw/fgqynk1xLmNFLuZngbhKj8nmD2vwH2\r\n9DEIoUxnzPB6ixM86IqQy9v15v48xOCGv9GXzXFknLzLQqUmE0nYgnynIgd23bOk\r\nPWAHxr8DBVqMCfsTX4Y158olaNDnhV88te1Mr269yEO8XvBSlKAyPsZdwu6gIHzz\r\nxP6YRRi/s8Sq3TK9iKL1ogyI492RPVFwXa3/Xrj0Dcyf3pkEMf7l3lkzBbWvD4OW\r\nB0ZwDw9knrdP1qiS8R6/h/1e7viXrtdfwoPBzHTgqQ1gmiYtkthm0ui7is2uT6/x\r\ngHhW238Yrpf1IZBUfEMFHvLskxIkYmDBMDEXevvzz3kw45+FzTfuEnCwaLJ19G7c\r\nZkg9xd6zOuhOfk9NDci6fXOC1eOZqqzZ8LLyqsFjd4tYM5jJJxYKeiuYxULq7Z3N\r\ndmiEvyYvcxOmTrJTy7ONuAjmq3hYIgtkoodnNLfbqjC/TnKoWtZYySHIOQARAQAB\r\ntEVQYXJhZG94IEludGVyYWN0aXZlIERpc3RyaWJ1dGlvbiAoUm9vdCBLZXkpIDxk\r\nZXZvcHNAcGFyYWRveHBsYXphLmNvbT6JAj4EEwECACgFAlkQVegCGwMFCQPCZwAG\r\nCwkIBwMCBhUIAgkKCwQWAgMBAh4BAheAAAoJEHiKpW2Z1k4cSmYQALU9tgM/WDxU\r\nf9gP3XXuV9tX3sp0badYQWtTUr9ZRXSsTxvGrJnAhA9Wbk3ZTvpYPWoUr4C0ahUe\r\nq17P+wodgekrnB+JJjUEy3lD9VMxzQ1owSS5DPiCfSMzZ0g+WG+hUf3ZxhV20T+M\r\nCYa6zkdcpILvX6TcbYRDnIRpHNzrNSfnX3j5wgHuBgDC4r6O89+Xop7b77Yf5n8E\r\nSxZpHdeH5hCUUWVRqUtqO8525XoR/l/yMoVK5DL/3NXp7LPQaghYZSNv988U3xQo\r\nXoR75KZSS3KQwiIwFuP1k1mBw1r8zA6WC/FGQ+pqRHd+USpKeJuzeH8UWZUdOcDJ\r\n6Nj3jukcflr9GgbfkPSpBRh8utdJQ75vfhRzVC7oCER3EugWKlmdxR4Or+BG2lig\r\naHcCR8KfAJ6okwGx+9NqwP+q088P9JI9i3FXi6NmhNsX0e9rdAJiv6zs9mGlPbJz\r\nqvVbFr/mTuB89Y1tYicwEYI4bEnamgqfvUCy0PyW0LmG46NZYVyZiX7fkyJIixi5\r\nL3v7w80XHui+5vtcmh2HftspdOPpM4PchPYlbeUVsAeyPPJyJ9gbKRl9k8AK/i2m\r\nPihzlJGy9GWc+wYJpT2iDUsVi6dcemFumfUEGZjH+VqL42Q+5TmCVz9xq5iWpZNw\r\nVLgtfOCnWwLNSXEC/xEw4nqUHUGw4MWmuQINBFkQVegBEACnScHw5xQnapvH+euJ\r\n91ISQkjiSkywY2GFBY4vaq1deJp5QsnIMSmoL3eSXalVkt1/VTNF1QA5k5KciZSk\r\nNvtFJtUXZqmdpHeZGEUVFA61y8mO6RKFA3JTCZcEwS2ogqHTB0cokxwBp15dNJ2N\r\nITkFuOvVjSYL/F41g/F7RolL5bQ0Y35cfJOvooCt5fbE+F9qiPAEXggHG/iIp505\r\n6y8P1sh2MvYAoaynpmdTKIgVf2VsgMLsRrktvy/2bCZ+RbXjiuXmY/y84hk/u+X7\r\nrVpvoMTOzRAGOzjJuvnRc2HZ0On4ba/11onxEA/GLhcxOtR2RLAfETv40IhX9MNG\r\nchakgTwNnBFCZCo+diRbWI68VSa7LkEfThExLGf+9GQyrLEwI6Ao1QbOlW87Q/uR\r\nOc+LdX6VgeMDVLoWKJD4Vs3ACSWnwXS4Lemn6DkqQMcMVmedtKfFsMZk07splwm3\r\navbghmee1LuvaPmuhOFf52DTv9+bj2Z1Sw7Mq6+oTUN7UIvq5Zz4UpioAsAc20g7\r\nI0IJxNhcGiIdr6VOLC86PMwPF4W39niV+O3IZJrzKSOVnw1YvHD+J+XARUZNdySa\r\nezrH6RUdfKw6TeZcjANzYpSEq+FYflyNfZlotNxDN7B2nHaDKsVXLiTFBzor7u2j\r\nYjdXmkWgLHkBcKz2Dhv6jkNkBQARAQABiQIlBBgBAgAPBQJZEFXoAhsMBQkDwmcA\r\nAAoJEHiKpW2Z1k4c6kYQAIIYxlOIeUFl7U4rC6xitaEI6cWg95KiHQI0G7uqMdrI\r\n4Pi+OEkQ3VUO7+VanXet5wh2phefN0sDt859r1DyzGvoQCSbEK6EAbeLvY5ia96v\r\nP+ykQMR6Oo/i4sizePqjpIoNNSD5ycXoDfFngB7j8j+MVrs9m6Vef9In6Gf9z8xz\r\nb26PPrHwLAn8PHoTwPA3S7a6cgOSqdzqS0a/ewxWxnAiVfbdv8WbZQZV+3T9hosl\r\nnfOke06LWlCriIpadoseHOomVIP9id1BjOqD0syrhucs7cUwjHWlWFUDdvX9RU6g\r\nxsmkhOqwkzuryePra273QTz9WXGq0Tq2fh/hRXjvKv3LHMOaK/Gzc712L9BDp/rF\r\nfLyHWDQtPJuv+aw5wYEEN68pm5JU/SHskjwTiDoj8sRjtLqyV3/nMN8gJ5/Ufy1U\r\niRBIoXrmihmaneD0BPvvj0ncVRwq9rQ2jHLkGpkHKe952qaEnDTiEQfpm9GUnC/i\r\nK5anx9Zd157Kv1fkX0KxoBC4sjZpsL8Yo1v+vtwkqyG6F2XqDaCpv28/nmIcUCh5\r\nUi2idLCLE/wgbPeMVEmc6/yerjdwxDrP+9U1NQ3gekz78gbBiX3yo/UXacRFUFwK\r\nmJllPRME9AklXkNJmaTCrwUx3gH5gxt8QQgw/iWkiZTGqDs5J1+3VfMqGPEDWlyk\r\n=FEWS\r\n-----END PGP PUBLIC KEY BLOCK-----";
    }
}
