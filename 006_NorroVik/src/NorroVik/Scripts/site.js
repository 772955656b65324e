// Site script: the pages include it.
