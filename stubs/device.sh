#!/usr/bin/env bash
# Stand-in for the serial device (no device is here): it reads each command up to its closing x.
# "l n rest" (a lowercase letter, a space, a number) is answered "l n OK restx", sent in two parts
# with a pause between, as bytes come in over a serial line; any other command gets no answer.
while IFS= read -r -d x command
do
    if [[ $command =~ ^([a-z]\ [0-9]+)(.*)$ ]]
    then
        answer="${BASH_REMATCH[1]} OK${BASH_REMATCH[2]}x"
        printf '%s' "${answer:0:3}"
        sleep 0.2
        printf '%s' "${answer:3}"
    fi
done
